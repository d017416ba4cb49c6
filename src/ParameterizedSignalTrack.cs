/*
 * Marker track that binds to a ParameterizedSignalReceiver, which receives its signals.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;

[Serializable]
[TrackColor(0.25f, 0.25f, 0.25f)]
[TrackBindingType(typeof(ParameterizedSignalReceiver))]
[ExcludeFromPreset]
public class ParameterizedSignalTrack : MarkerTrack
{
    
}
