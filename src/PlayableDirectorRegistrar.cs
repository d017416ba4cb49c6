/*
 * Registers this object's PlayableDirector in a shared registry while the object exists, and
 * pauses and resumes its playback as the object is disabled and enabled.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Runs earlier than scripts with the default execution order of 0.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class PlayableDirectorRegistrar : InitializationBehaviour
{
    private PlayableDirector playableDirector;

    [SerializeField] private bool resumeOnEnable = true;
    
    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        playableDirector = GetComponent<PlayableDirector>();
        if(playableDirector == null)
        {
            CSDebug.LogError("PlayableDirector is null!");
            // Without a director nothing is registered, and the enable and disable handlers return
            // early.
            yield break;
        }
        
        Registry<PlayableDirector>.AddDistinct(playableDirector);
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        
        Registry<PlayableDirector>.Remove(playableDirector);
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        if(playableDirector == null)
            return;
        
        if(playableDirector.state == PlayState.Paused && resumeOnEnable)
            playableDirector.Resume();
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        
        if(playableDirector == null)
            return;

        // Both Pause and Resume depend on resumeOnEnable, so clearing it leaves playback
        // untouched.
        if(playableDirector.state == PlayState.Playing && resumeOnEnable)
            playableDirector.Pause();
    }
}
