/*
 * Loads one stored profile at startup, gives each registered data handler its own byte block from
 * it, and writes every handler's block back on save. Loading is asynchronous, and AwakeEx waits
 * until ProfileState leaves Loading. The stored bytes are a protobuf record holding a version
 * string and a payload; the payload is a UnitySerializer list that pairs handler ids with their
 * data. A handler registered after loading still receives its block at once, and the pause and
 * pre-close app states trigger a save. Bad data or a version mismatch gives an empty container,
 * which leads to a fresh profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using DataProfile.ProtoBufModel;
using UnityEngine;

namespace ZALVETIA.GameSDK.Profiles
{
    public class ProfilesHandler : SingletonInitializationBehaviour<ProfilesHandler>, IAppStateListener
    {
        public delegate void AppProfileVersionMismatchResolverFunction(string profileVersion, string requiredVersion,
            Response response);

        /// <summary>
        /// Saving, Loading and Loaded gate SaveProfile. NotLoaded is an alias with the same value
        /// as Unloaded.
        /// </summary>
        public enum State
        {
            Unloaded,
            Loading,
            Loaded,
            Saving,
            NotLoaded = Unloaded
        }

        /// <summary>
        /// The whole-profile payload. Valid is false for default(ProfileContainer), which is what
        /// every failure path of DeserializeProfileData returns.
        /// </summary>
        private struct ProfileContainer : ICustomUnitySerialization
        {
            public bool Valid => _profileHandlersData != null;

            private List<ProfileHandlerDataContainer> _profileHandlersData;

            public List<ProfileHandlerDataContainer> ProfileHandlersData
            {
                get => _profileHandlersData;
                internal set => _profileHandlersData = value;
            }

            public void Serialize(UnitySerializer serializer)
            {
                // A null list is written as an empty list, so a default container still writes a
                // list.
                UnitySerializer.Serialize(serializer, _profileHandlersData ?? new List<ProfileHandlerDataContainer>());
            }

            public void Deserialize(UnitySerializer serializer)
            {
                // The as cast leaves the list null, and Valid false, when the object read back is
                // not that list type.
                _profileHandlersData = UnitySerializer.Deserialize(serializer, typeof(List<ProfileHandlerDataContainer>)) as List<ProfileHandlerDataContainer>;
            }
        }

        /// <summary>
        /// One handler's block, matched to its handler by ProfileHandlerId when loading. The field
        /// order in Serialize and Deserialize must stay the same.
        /// </summary>
        private struct ProfileHandlerDataContainer : ICustomUnitySerialization
        {
            public ProfileHandlerDataContainer(string profileHandlerId, byte[] profileData)
            {
                ProfileHandlerId = profileHandlerId;
                ProfileHandlerData = profileData;
            }

            public string ProfileHandlerId { get; private set; }
            public byte[] ProfileHandlerData { get; private set; }

            public void Serialize(UnitySerializer serializer)
            {
                UnitySerializer.Serialize(serializer, ProfileHandlerId);
                UnitySerializer.Serialize(serializer, ProfileHandlerData);
            }

            public void Deserialize(UnitySerializer serializer)
            {
                ProfileHandlerId = UnitySerializer.DeserializeString(serializer);
                ProfileHandlerData = UnitySerializer.DeserializeByteArray(serializer);
            }
        }

        /// <summary>
        /// The cached profile. Each save merges the handlers' latest blocks into it, so blocks of
        /// handlers that are not registered at the moment are kept.
        /// </summary>
        private ProfileContainer serializedProfile;
        private List<IProfileDataHandler> profileDataHandlers = new List<IProfileDataHandler>();

        /// <summary>
        /// Frame of the last Resumed state. With the starting value -1, the check 4 &gt; frameCount
        /// holds for frames 0 to 3, so calls in those early frames are ignored as well.
        /// </summary>
        private int lastResumeTime = -1;

        private State _profileState;

        public State ProfileState
        {
            get => _profileState;
            private set
            {
                // SetChanged is called only on a real change, so setting the current state again
                // notifies no one.
                if (_profileState == value) return;
                _profileState = value;
                SetChanged();
            }
        }

        /// <summary>
        /// Cleared when the version-mismatch resolver answers Cancelled. While it is false,
        /// SaveProfile reports success without writing. RestartWithProfile turns it back on.
        /// </summary>
        private bool savePermitted = true;

        /// <summary>
        /// Called with the stored and required versions when they differ. Loading awaits the
        /// Response, so the resolver must complete it.
        /// </summary>
        public static event AppProfileVersionMismatchResolverFunction AppProfileVersionMismatchResolver;

        public int Order => 999;

        protected override System.Collections.IEnumerable AwakeEx()
        {
            Config_GameSDK config;

            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                TryGetService(out config)
            );

            // Not awaited; the loop below checks once per frame until the async load sets a state
            // other than Loading.
            LoadOrCreateProfileFile();

            while (ProfileState == State.Loading)
            {
                yield return null;
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            AppStateHandler.RegisterOnStateChange(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            AppStateHandler.UnRegisterOnStateChange(this);
        }

        /// <summary>
        /// Duplicate registrations are ignored. A handler that registers after loading at once
        /// receives its stored block or creates its initial data. Before that point, loading either
        /// deserializes it or clears it through CreateInitialProfile.
        /// </summary>
        public static void Register(IProfileDataHandler profileDataHandler)
        {
            if (instance.profileDataHandlers.Contains(profileDataHandler)) return;

            instance.profileDataHandlers.Add(profileDataHandler);
            instance.DeserializeProfileHandlerData(profileDataHandler);
        }

        public static void UnRegister(IProfileDataHandler profileDataHandler)
        {
            // Returns early when no singleton exists.
            if (!DoesSingletonInstanceExist(false)) return;
            instance.profileDataHandlers.Remove(profileDataHandler);
        }

        /// <summary>
        /// Passes the first stored block whose id equals the handler's id to Deserialize. When no
        /// block matches, or no container exists, the handler creates its initial profile instead.
        /// Calls made before loading has finished do nothing.
        /// </summary>
        private void DeserializeProfileHandlerData(IProfileDataHandler dataHandler)
        {
            if (ProfileState != State.Loaded) return;

            if (!serializedProfile.Valid) // nothing was (deserialized) and (created) yet
            {
                dataHandler.CreateInitialProfile();
                return;
            }

            for (int i = 0; i < serializedProfile.ProfileHandlersData.Count; i++)
            {
                ProfileHandlerDataContainer dataContainer = serializedProfile.ProfileHandlersData[i];

                if (dataContainer.ProfileHandlerId != dataHandler.ProfileDataHandlerId) continue;

                dataHandler.Deserialize(dataContainer.ProfileHandlerData);
                return;
            }

            dataHandler.CreateInitialProfile();
        }

        public bool ApplicationStateChange(AppStateHandler.ApplicationState stateChange)
        {
            // Example: after a Resumed at frame 100, calls in frames 100 to 104 return true
            // without acting, because 105 > frameCount; frame 105 is handled normally.
            if ((lastResumeTime + 5) > Time.frameCount) return true; // Ignoring any calls for the next five frame

            switch (stateChange)
            {
                case AppStateHandler.ApplicationState.Resumed:
                    lastResumeTime = Time.frameCount;
                    return true;
                case AppStateHandler.ApplicationState.PreClose:
                    // Passes SaveProfile's result back, which is false only when a save is already
                    // running.
                    return SaveProfile();
                case AppStateHandler.ApplicationState.Paused:
                    // When AppStateHandler.JustPaused is set, the pause is acknowledged without
                    // saving.
                    if (AppStateHandler.JustPaused) return true;
                    return SaveProfile();
                default:
                    return true;
            }
        }


        /// <summary>
        /// As an async void method it cannot be awaited, so callers watch ProfileState for
        /// progress. The finally block sets Loaded on every exit, including early returns and
        /// exceptions thrown by storage.
        /// </summary>
        private async void LoadOrCreateProfileFile()
        {
            ProfileState = State.Loading;
            try
            {
                if (await ProfileStorage.DoesProfileExist())
                {
                    var bytes = await ProfileStorage.Read();
                    var profile = await DeserializeProfileData(bytes);

                    // An invalid result covers both failed decoding and a version mismatch; both
                    // replace the profile with a new one, and its save is skipped if the resolver
                    // cancelled.
                    if (!profile.Valid)
                    {
                        CreateInitialProfile();
                        return;
                    }

                    // Loaded is set before the loop because DeserializeProfileHandlerData returns
                    // early in any other state.
                    serializedProfile = profile;
                    ProfileState = State.Loaded;

                    for (var i = 0; i < profileDataHandlers.Count; i++)
                    {
                        var dataHandler = profileDataHandlers[i];
                        DeserializeProfileHandlerData(dataHandler);
                    }

                    return;
                }

                CSDebug.Log("No profile-file exists. Creating new.");
                CreateInitialProfile();
            }
            finally
            {
                ProfileState = State.Loaded;
            }
        }

        /// <summary>
        /// Decodes the protobuf wrapper, checks its version against
        /// Config_GameSDK.AppProfileVersion, then unpacks the UnitySerializer payload. Every
        /// failure returns default(ProfileContainer), whose Valid is false. The only await is the
        /// wait on the mismatch resolver.
        /// </summary>
        private async Task<ProfileContainer> DeserializeProfileData(byte[] profileBytes)
        {
            SerializedProfile serializedProfile;
            List<KeyValuePair<string, string>> deserializationInfo;

            var status = ProtoBufModelsSerializer.Deserialize(new DataProfileSerializer(),
                profileBytes,
                out serializedProfile,
                out deserializationInfo);

            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                CSDebug.LogError("Profile Deserialization failed: " + status);

                return new ProfileContainer();
            }

            if (serializedProfile.appProfileVersion != Config_GameSDK.AppProfileVersion)
            {
                CSDebug.LogError("Profile appProfileVersion mismatch.");

                if (AppProfileVersionMismatchResolver != null)
                {
                    CSDebug.Log("AppProfileVersionMismatchResolver found. Calling resolver.");

                    var response = new Response();
                    AppProfileVersionMismatchResolver(serializedProfile.appProfileVersion,
                        Config_GameSDK.AppProfileVersion, response);
                    // Loading waits here until the resolver completes the response. A Cancelled
                    // result turns off saving, so the fresh profile created next does not
                    // overwrite the stored bytes.
                    await response;
                    if (response.Result == CallResult.Cancelled) savePermitted = false;
                }
                else
                {
                    CSDebug.Log("No AppProfileVersionMismatchResolver found. Creating new profile.");
                }

                // Returned whatever the resolver decided, so on this path the mismatched data is
                // not handed to any handler.
                return new ProfileContainer();
            }

            return (ProfileContainer)UnitySerializer.Deserialize(new UnitySerializer(serializedProfile.profileData),
                typeof(ProfileContainer));
        }

        /// <summary>
        /// Replaces the cached profile with an empty list, clears every registered handler, then
        /// saves.
        /// </summary>
        public void CreateInitialProfile()
        {
            ProfileState = State.Loading;

            serializedProfile = new ProfileContainer
            {
                ProfileHandlersData = new List<ProfileHandlerDataContainer>()
            };

            for (int i = 0; i < profileDataHandlers.Count; i++)
            {
                profileDataHandlers[i].ClearData();
            }

            ProfileState = State.Loaded;

            // The save serializes the freshly cleared handlers, so their current state becomes the
            // stored profile.
            SaveProfile();
        }

        /// <summary>
        /// Returns false only when a save is already in progress. A skipped save (not permitted,
        /// wrong state, or a serialization error) still returns true. Writing is asynchronous, and
        /// ProfileState stays Saving until the storage callback runs.
        /// </summary>
        public bool SaveProfile()
        {
            if (ProfileState == State.Saving)
                return false;

            if (!savePermitted)
            {
                return true;
            }

            if (ProfileState != State.Loaded)
            {
                CSDebug.LogError($"Status is {ProfileState}. Saving profile is not allowed and will be skipped");
                return true;
            }

            ProfileState = State.Saving;
            // Setting Saving first makes a second call return false while serializing or writing
            // is still under way.
            var data = SerializeCurrentProfileState();

            if (data == null)
            {
                ProfileState = State.Loaded;
                return true;
            }

            WriteProfileData(data);

            return true;
        }

        /// <summary>
        /// Also used by RestartWithProfile, which writes raw bytes without going through
        /// SaveProfile's checks.
        /// </summary>
        private void WriteProfileData(byte[] data)
        {
            ProfileState = State.Saving;
            ProfileStorage.Write(data, () =>
            {
                ProfileState = State.Loaded;
            });
        }

        /// <summary>
        /// Merges each handler's new block into the cached container, replacing any older block
        /// with the same id, then wraps the container with the current version. A handler whose
        /// Serialize throws keeps its previous block. Returns null when protobuf encoding fails,
        /// even though the cache has already been updated.
        /// </summary>
        public byte[] SerializeCurrentProfileState()
        {
            foreach (var handler in profileDataHandlers)
            {
                byte[] serializedData = null;

                try
                {
                    serializedData = handler.Serialize();
                }
                catch (Exception e)
                {
                    CSDebug.LogError(
                        $"Error serializing ProfileDataHandler {handler.GetType().FullName} occured!\n{e}");
                    continue;
                }

                // Remove then add keeps one block per id, and the replaced block moves to the end
                // of the list.
                serializedProfile.ProfileHandlersData.RemoveAll((x) => x.ProfileHandlerId == handler.ProfileDataHandlerId);

                serializedProfile.ProfileHandlersData.Add(new ProfileHandlerDataContainer(handler.ProfileDataHandlerId, serializedData));
            }

            var unitySerializer = new UnitySerializer();
            UnitySerializer.Serialize(unitySerializer, serializedProfile);

            var profileToSerialize = new SerializedProfile
            {
                appProfileVersion = Config_GameSDK.AppProfileVersion,
                profileData = unitySerializer.ByteArray
            };

            byte[] bytes;
            var status = ProtoBufModelsSerializer.Serialize(new DataProfileSerializer(), profileToSerialize, null,
                true, out bytes);

            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                CSDebug.LogError($"Error saving profile. Result: {status}");
                return null;
            }

            return bytes;
        }

        #region Debug/Cheats

        [CheatGuiInvokable(true, true)]
        public async void CreateNewProfile()
        {
            // Only debug builds do anything here; other builds return at once.
            if (!Config_Essentials.DebugBuild) return;

            CreateInitialProfile();

            // The restart waits until the storage callback has ended the Saving state.
            while (ProfileState == State.Saving)
            {
                await Task.Yield();
            }

            AppRestarter.Restart();
        }

        /// <summary>
        /// Decodes the given bytes only to check that they form a valid profile, then writes them
        /// unchanged as the stored profile and restarts. savePermitted is turned back on after
        /// decoding, undoing an earlier Cancelled answer from the resolver.
        /// </summary>
        public async void RestartWithProfile(byte[] data)
        {
            if (!Config_Essentials.DebugBuild) return;

            ProfileContainer profile = await DeserializeProfileData(data);
            savePermitted = true;

            if (!profile.Valid)
            {
                CSDebug.LogError("Profile parsed from given data is not valid");
                return;
            }

            WriteProfileData(data);

            while (ProfileState == State.Saving)
            {
                await Task.Yield();
            }

            AppRestarter.Restart();
        }

        #endregion
    }
}
