/*
 * Plays or stops the PlayableDirector on the same object; Spin has to run before Stop, because
 * Stop uses the director that Spin looked up.
 */
using UnityEngine;
using ZALVETIA.Essentials;

public class BrickVehicleWheel : MonoBehaviour
{
    private UnityEngine.Playables.PlayableDirector director;

    public void Spin()
    {
        director = GetComponent<UnityEngine.Playables.PlayableDirector>();
        director.Play();
    }

    public void Stop()
    {
        director.Stop();
    }
}
