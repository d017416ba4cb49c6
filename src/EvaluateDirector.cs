/*
 * Lets a timeline be scrubbed by hand through a 0–1 percentage. Start stops normal playback, and
 * each Update clamps the percentage and evaluates the director at that point, so 0.5 of a 10 s
 * asset shows 5 s.
 */
using UnityEngine;

using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class EvaluateDirector : MonoBehaviour
{
    private PlayableDirector director;

    public float percentage = 0;

    private double duration;

    void Start()
    {
        director = GetComponent<PlayableDirector>();
        // Caches the asset length once, so a later asset change isn't picked up.
        duration = director.playableAsset.duration;

        director.Stop();
        director.Evaluate();

    }
    void Update()
    {
        if (percentage > 1)
            percentage = 1;
        if (percentage < 0)
            percentage = 0;

        director.time = duration * percentage;
        director.Evaluate();
    }
}
