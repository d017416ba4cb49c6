/*
 * Sync step that keeps yielding one frame at a time while the ProfilesHandler singleton's profile
 * state is NotLoaded or Loading, and so finishes as soon as the profile reaches any other state.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;
using System.Collections;

public class ProfilesHandlerLoadingManagerSync : LoadingManagerSyncIniBehaviour
{
    protected override IEnumerable Sync(CustomCoroutines.SyncMode mode)
    {
        while (SingletonInitializationBehaviour<ProfilesHandler>.instance.ProfileState == ProfilesHandler.State.NotLoaded ||
                 SingletonInitializationBehaviour<ProfilesHandler>.instance.ProfileState == ProfilesHandler.State.Loading)
        {
            yield return null;
        }
    }
}
