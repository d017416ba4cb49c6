/*
 * Starts a timeline at a random point in its asset: in Awake it stops the director, picks an
 * initial time between 0 and the asset's duration, and restarts it if it plays on awake.
 */
using UnityEngine;
using UnityEngine.Playables;

public class RandomPlayableInitTime : MonoBehaviour
{
    void Awake()
    {
        var playableDirector = GetComponent<PlayableDirector>();

        playableDirector.Stop();
        playableDirector.initialTime = UnityEngine.Random.Range(0, (float)playableDirector.playableAsset.duration);
        if (playableDirector.playOnAwake)
        {
            playableDirector.Play();
        }

    }
}
