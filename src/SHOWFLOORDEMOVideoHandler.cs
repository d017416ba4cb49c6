/*
 * Watches for idleness and switches a demo-video mode. After noInputTimerSec seconds without input
 * from the Rewired pointer setter, it marks the video as playing, mutes the master mixer and
 * publishes true through its binding. Any input resets the timer and reverses all three.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SHOWFLOORDEMOVideoHandler : InitializationBehaviour
{
    [SerializeField] AudioMixer globalAudioMixerMaster;
    [SerializeField] float noInputTimerSec = 60;

    [Injected] private RootBinding<bool> demoVideoPlayingBinding;
    [SerializeField] private string demoVideoPlayingBindingName;
    [Injected] private PointerTypeSetter_Rewired pointerTypeSetter_Rewired;

    private float timeSinceLastInput = 0;

    bool playingDemoVideo = false;
    /// <summary>
    /// Only a real change writes to the mixer and the binding, so Update can assign it every frame.
    /// </summary>
    private bool PlayingDemoVideo { get { return playingDemoVideo; } set
        {

            if (playingDemoVideo == value)
            {
                return;
            }

            playingDemoVideo = value;

            // -80 dB is the floor of Unity's audio mixer, which is effectively silent.
            globalAudioMixerMaster.SetFloat("MasterVolume", value ? -80f : 0);
            demoVideoPlayingBinding.SetImmediate(value);
        } }

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), GetService(out demoVideoPlayingBinding, demoVideoPlayingBindingName), GetService(out pointerTypeSetter_Rewired));
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        // Unmutes and clears the mode when the component is turned off, and restarts the idle
        // count.
        this.PlayingDemoVideo = false;
        this.timeSinceLastInput = 0;
    }

    void Update()
    {
        if (pointerTypeSetter_Rewired.AnyInput)
        {
            timeSinceLastInput = 0;
        }
        else
        {
            timeSinceLastInput += Time.deltaTime;
        }

        // With the default of 60, the mode turns on in the first frame where the summed idle time
        // exceeds 60 seconds.
        this.PlayingDemoVideo = timeSinceLastInput > noInputTimerSec;
    }
}
