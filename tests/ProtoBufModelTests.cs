/*
 * Checks that each save-data type survives a length-prefixed serialize and deserialize through the
 * protobuf-net model that handles it. Options, primitives and the profile wrapper go through
 * DataProfileSerializer, while the header and float3 go through ProtoBufSharedSerializer.
 * Constructions go through a model that protobuf-net builds at runtime. Every case goes through
 * the shared RoundTrip helper, so all of them use the same Base128 prefix and field number.
 */
using System.Collections.Generic;
using System.IO;
using DataProfile.ProtoBufModel;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.UnityDataTypes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProtoBufModelTests
    {
        /// <summary>
        /// Writes the value with a Base128 length prefix and field number 0, so no field header is
        /// written. It then rewinds and reads back exactly one message of the same declared type.
        /// </summary>
        private static T RoundTrip<T>(TypeModel model, T value)
        {
            using (var stream = new MemoryStream())
            {
                model.SerializeWithLengthPrefix(stream, value, typeof(T), PrefixStyle.Base128, 0);
                // The write leaves the stream at its end, so without rewinding the read would find
                // no data.
                stream.Position = 0;
                return (T)model.DeserializeWithLengthPrefix(stream, null, typeof(T), PrefixStyle.Base128, 0);
            }
        }

        [Fact]
        public void SaveModelsRoundTripThroughTheirSerializers()
        {
            var profileModel = new DataProfileSerializer();

            var options = new SerializedOptions();
            options.globalOptions["Language"] = "de";
            options.deviceOptions["device-1"] = new Dictionary<string, string> { { "Resolution", "1920x1080" } };
            var readOptions = RoundTrip(profileModel, options);
            Assert.Equal("de", readOptions.globalOptions["Language"]);
            Assert.Equal("1920x1080", readOptions.deviceOptions["device-1"]["Resolution"]);

            var primitives = new SerializedPrimitives();
            // The bool and the int share the key "done", and both are expected back, so each
            // primitive type keeps its own key space.
            primitives.SetBool("done", false);
            primitives.SetInt("done", -3);
            primitives.SetString("name", "Anna");
            primitives.SetFloat("volume", 0.25f);
            var readPrimitives = RoundTrip(profileModel, primitives);
            Assert.True(readPrimitives.GetBool("done", out bool done) && !done);
            Assert.True(readPrimitives.GetInt("done", out int count) && count == -3);
            Assert.True(readPrimitives.GetString("name", out string name) && name == "Anna");
            Assert.True(readPrimitives.GetFloat("volume", out float volume) && volume == 0.25f);

            var profile = new SerializedProfile { profileData = new byte[] { 1, 2, 3 }, appProfileVersion = "7" };
            var readProfile = RoundTrip(profileModel, profile);
            Assert.Equal(new byte[] { 1, 2, 3 }, readProfile.profileData);
            Assert.Equal("7", readProfile.appProfileVersion);

            var sharedModel = new ProtoBufSharedSerializer();
            // The header is built from the ProtoBufHeaderAttribute on SerializedProfile, and the
            // "1.0" version checked below comes from that attribute rather than from an assignment
            // here.
            var header = new ProtoBufHeader((ProtoBufHeaderAttribute)typeof(SerializedProfile).GetCustomAttributes(typeof(ProtoBufHeaderAttribute), true)[0])
            {
                compressedDataByteCount = 12,
                compressedDataChecksum = -5,
                metaData = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("slot", "1") }
            };
            var readHeader = RoundTrip(sharedModel, header);
            Assert.Equal("1.0", readHeader.version);
            Assert.Equal(12, readHeader.compressedDataByteCount);
            Assert.Equal(-5, readHeader.compressedDataChecksum);
            Assert.Equal("1", Assert.Single(readHeader.metaData).Value);

            // float3 is assigned from a Vector3 through a conversion, and the round-tripped value
            // must compare equal with ==.
            float3 position = new Vector3(1f, 0f, -2f);
            Assert.True(RoundTrip(sharedModel, position) == position);

            // No precompiled model covers constructions here, so protobuf-net builds one from the attributes.
            var brick = new SerializedBrick { LegoBrickId = "3001", Position = new Vector3(2f, 1f, 3f), Rotation = 90, NonPaletteBrickId = "np" };
            var construction = new SerializedConstruction { Name = "House", Finished = true, Bricks = { brick } };
            construction.MetaData["thumb"] = new byte[] { 9 };
            var readConstruction = RoundTrip(RuntimeTypeModel.Create(), construction);
            Assert.Equal("House", readConstruction.Name);
            Assert.True(readConstruction.Finished);
            Assert.Equal(new byte[] { 9 }, readConstruction.MetaData["thumb"]);
            var readBrick = Assert.Single(readConstruction.Bricks);
            Assert.True(readBrick.Equals(brick));
            // A brick with a NonPaletteBrickId is expected to read back as composite, and its
            // position (2, 1, 3) is expected back as the integer spot (2, 1, 3).
            Assert.True(readBrick.IsCompositeBrick);
            Assert.Equal(new Vector3Int(2, 1, 3), readBrick.ConstructionSpotSpacePosition);
        }
    }
}
