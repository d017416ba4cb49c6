/*
 * Checks that a profile survives a save, a host reset and a new start, and that a damaged file is
 * caught and replaced. Start builds the boot hierarchy while it is inactive, activates it and
 * waits until the handler reports Loaded and the primitives data exists. Each profile test writes
 * values, saves, resets the host and starts again to read them back from disk. The serializer test
 * works on a model directly, comparing compressed and plain sizes and checking that a one-bit
 * change is rejected.
 */
using System.Collections.Generic;
using System.IO;
using DataProfile.ProtoBufModel;
using UnityEngine;
using Xunit;
using ZALVETIA.GameSDK.Profiles;

namespace Tests
{
    public class ProfilesTests : TestBase
    {
        /// <summary>The boot scene's profile services: file system on disk, config, handler and two data handlers.</summary>
        private static ProfilesHandler Start(out OptionsProfile options, out CSPrimitivesProfile primitives)
        {
            // The root stays inactive while the handler and both data sections are attached, so
            // every component is in place before any of them wakes on activation.
            var root = Root("Boot");
            var handler = ProfileServices(root);
            options = Add<OptionsProfile>(Child(root, "Options"));
            primitives = Add<CSPrimitivesProfile>(Child(root, "Primitives"));
            root.SetActive(true);
            // C# lambdas cannot capture an out parameter, so the value is copied into a local
            // first.
            var p = primitives;
            // The wait also requires GlobalPrimitives to be non-null, because callers read
            // primitives right after Start. The result is asserted, so a profile that never loads
            // fails here and not later on a null access.
            Assert.True(UnityHost.RunUntil(() => handler.ProfileState == ProfilesHandler.State.Loaded && p.GlobalPrimitives != null, 100));
            return handler;
        }

        [Fact] // J17, J19
        public void ASavedProfileIsLoadedByTheNextStart()
        {
            DataFolder("saved");
            // The path is read before Start; the check after Start shows that loading with no
            // saved profile still leaves a file on disk.
            string file = ProfileFile;
            var handler = Start(out var options, out var primitives);
            Assert.True(File.Exists(file));

            options.SetFloatOptionValue("MusicVolume", 0.25f);
            primitives.GlobalPrimitives.SetInt("Coins", 12);
            primitives.GamePrimitives.SetString("World", "Castle");
            Assert.True(handler.SaveProfile());
            // The test waits for Loaded again before the host is reset, so the reset does not
            // interrupt the save.
            Assert.True(UnityHost.RunUntil(() => handler.ProfileState == ProfilesHandler.State.Loaded, 100));

            // The next Start builds fresh components, which can only know what the file on disk
            // holds.
            UnityHost.Reset();
            handler = Start(out options, out primitives);

            // 0.25 is exact in binary floating point, so an exact comparison after the round trip
            // is sound.
            Assert.True(options.GetFloatOptionValue("MusicVolume", out float volume) && volume == 0.25f);
            Assert.True(primitives.GlobalPrimitives.GetInt("Coins", out int coins) && coins == 12);
            Assert.True(primitives.GamePrimitives.GetString("World", out string world) && world == "Castle");

            // A loaded profile is saved again: its primitives are written by the serializer they were read with.
            primitives.GlobalPrimitives.SetInt("Coins", 13);
            Assert.True(handler.SaveProfile());
            UnityHost.Reset();
            Start(out options, out primitives);
            Assert.True(primitives.GlobalPrimitives.GetInt("Coins", out coins) && coins == 13);
        }

        [Fact] // J17: the checksum in the header catches a damaged file, and a new profile replaces it
        public void ADamagedProfileIsReplacedByANewOne()
        {
            DataFolder("damaged");
            string file = ProfileFile;
            var handler = Start(out var options, out var primitives);
            primitives.GlobalPrimitives.SetInt("Coins", 12);
            handler.SaveProfile();
            Assert.True(UnityHost.RunUntil(() => handler.ProfileState == ProfilesHandler.State.Loaded, 100));
            UnityHost.Reset();

            byte[] bytes = File.ReadAllBytes(file);
            // XOR with 0x55 flips four bits of the third byte from the end and keeps the length,
            // so only the header checksum shows the damage.
            bytes[bytes.Length - 3] ^= 0x55;
            File.WriteAllBytes(file, bytes);
            var log = new List<string>();
            // Log messages are collected so that the load's checksum error can be looked up after
            // Start.
            Application.logMessageReceived += (message, stack, type) => log.Add(message);

            Start(out options, out primitives);

            Assert.Contains(log, x => x.Contains("ChecksumMismatch"));
            // The replacement profile is new, so the coins saved before the damage are gone.
            Assert.False(primitives.GlobalPrimitives.HasInt("Coins"));
            // The replacement was written over the damaged file, so its bytes differ.
            Assert.NotEqual(bytes, File.ReadAllBytes(file));
        }

        [Fact] // J26
        public void TheSerializerCompressesChecksAndReadsBackAModel()
        {
            var model = new DataProfileSerializer();
            var options = new SerializedOptions();
            for (int i = 0; i < 50; i++)
                options.globalOptions["Option" + i] = "the same long value again and again";
            var meta = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("slot", "1") };

            // The fourth argument turns compression on or off. The same model, options and
            // metadata are serialized both ways so the sizes can be compared.
            Assert.Equal(ProtoBufModelsSerializer.DeSerializationStatus.Success, ProtoBufModelsSerializer.Serialize(model, options, meta, true, out byte[] packed));
            ProtoBufModelsSerializer.Serialize(model, options, meta, false, out byte[] plain);
            Assert.True(packed.Length < plain.Length / 2);

            Assert.Equal(ProtoBufModelsSerializer.DeSerializationStatus.Success, ProtoBufModelsSerializer.Deserialize(model, packed, out SerializedOptions read, out var readMeta));
            Assert.Equal(options.globalOptions, read.globalOptions);
            Assert.Equal("1", readMeta[0].Value);

            // Flipping the lowest bit of the last byte must be reported as ChecksumMismatch.
            packed[packed.Length - 1] ^= 1;
            Assert.Equal(ProtoBufModelsSerializer.DeSerializationStatus.ChecksumMismatch, ProtoBufModelsSerializer.Deserialize(model, packed, out read, out _));
        }
    }
}
