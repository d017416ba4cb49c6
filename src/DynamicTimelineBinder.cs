/*
 * Binds an object from this GameObject, from an override, or from another registered binder to one
 * of two places on the timeline of the PlayableDirector found in the parents: a named output
 * track, or an exposed reference field of the n-th clip of a named track. UpdateBinding runs each
 * pass in this order: SetTargetTimeline picks the timeline, the GetCurrentlyBound methods end the
 * pass if the target is already bound, the GetAvailable methods choose a track or clip by
 * bindMode, and GetBindTargetReference converts BindTargetObject to the needed type before
 * SetGenericBinding or SetReferenceValue writes it. Binders in Proxy mode never bind; they join
 * the static proxySubjects list and raise proxySubjectChanged, which makes matching
 * ProxySubject-located binders run a pass. Passes also start from OnServiceChanged and, for
 * DestinationChanges, from Update when the director's asset changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Removing an / Disabling this Component on an Active Clip with a dependency is UNSUPPORTED !!!
/// 
/// Due to interim Editor re-serialization / re-initialization - Timeline Playback will break!!!
/// </summary>
[ExecuteAlways]
public class DynamicTimelineBinder : InitializationBehaviour
{
    /// <summary>
    /// Decides when passes run: EditorOnly is skipped by OnServiceChanged and leaves
    /// _targetTimeline untouched in SetTargetTimeline, InitialDestination keeps the first timeline
    /// read, and DestinationChanges re-reads the timeline each pass and rebinds from Update when it
    /// changes.
    /// </summary>
    public enum BindFrequency
    {
        EditorOnly,
        InitialDestination,
        DestinationChanges
    }

    /// <summary>
    /// Order matters: UpdateBinding treats every value from FirstTrack_ClipExposedReference onward
    /// as a clip exposed-reference mode, so a new track mode must be declared before it.
    /// </summary>
    public enum BindMode
    {
        /// <summary>
        /// Bind to first Track with name
        /// </summary>
        First_Track,
        /// <summary>
        /// Try to bind to an empty Track with name
        /// </summary>
        PreferEmpty_Track,
        /// <summary>
        /// Only bind to an empty Track if any - otherwise dont bind
        /// </summary>
        Empty_Track,
        /// <summary>
        /// Does not bind to any timeline. instead registers in proxySubjects and waits until it gets bound to any timeline from outside
        /// </summary>
        Proxy,

        /// <summary>
        /// bind to n-th clip in first track named "TrackName"
        /// </summary>
        FirstTrack_ClipExposedReference,
        /// <summary>
        /// bind to first empty n-th clip in tracks named "TrackName" - otherwise to first
        /// </summary>
        PreferEmpty_ClipExposedReference,
        /// <summary>
        /// bind to first empty n-th clip in tracks named "TrackName" - otherwise dont bind
        /// </summary>
        Empty_ClipExposedReference
    }

    public enum BindTargetLocation
    {
        /// <summary>
        /// Search for bindable target on gameObject
        /// </summary>
        Self,
        /// <summary>
        /// Search for bindable target on transformOverride (fallback when transformOverride == null -> Self)
        /// </summary>
        Override,
        /// <summary>
        /// Search for bindable target in proxySubjects (by same TrackName)
        /// </summary>
        ProxySubject
    }

    /// <summary>
    /// Reflection members cached between calls to GetExposedPropertyName and looked up again when
    /// the clip, asset or reference type no longer matches the cached one.
    /// </summary>
    private PropertyInfo trackAssetClipProperty;
    private FieldInfo clipExposedReferenceField;
    private FieldInfo exposedReferenceNameField;

    [SerializeField]
    private BindFrequency bindFrequency = BindFrequency.InitialDestination;
    [SerializeField]
    [Tooltip("SELF\nSearch for bindable target on gameObject\n\nOVERRIDE\nSearch for bindable target on transformOverride (fallback when transformOverride == null -> Self)\n\nPROXY SUBJECT\nSearch for bindable target in proxySubjects (by same TrackName)\n\n")]
    private BindTargetLocation bindTargetLocation = BindTargetLocation.Self;
    [SerializeField]
    private UnityEngine.Object bindTargetOverride = null;
    [SerializeField]
    private string trackName = "";
    /// <summary>
    /// Index into the clips of each track named trackName; the default -1, or any value not below a
    /// track's clip count, makes the clip modes skip that track.
    /// </summary>
    [SerializeField]
    private int _clipIdx = -1;
    public int ClipIdx => _clipIdx;
    /// <summary>
    /// Name of an ExposedReference&lt;T&gt; field on the clip's playable asset; its T is the type
    /// BindTargetObject is converted to for clip modes.
    /// </summary>
    [SerializeField]
    private string _exposedReferenceFieldName = "";
    public string BindToClipExposedReference => _exposedReferenceFieldName;
    [SerializeField]
    [Tooltip(@"Only rebinds to a new Track if not already bound to any

First_Track
Bind to first Track with name

PreferEmpty_Track
Try to bind to an empty Track with name

Empty_Track
Only bind to an empty Track if any - otherwise don't bind

Proxy
Does not bind to any timeline. instead registers in proxySubjects and waits until it gets bound to any timeline from outside

FirstTrack_ClipExposedReference
//bind to n-th clip in first track named ""TrackName""

PreferEmpty_ClipExposedReference
//bind to first empty n-th clip in tracks named ""TrackName"" - otherwise to first

Empty_ClipExposedReference
//bind to first empty n-th clip in tracks named ""TrackName"" - otherwise dont bind

")]

    private BindMode bindMode = BindMode.First_Track;
    /// <summary>
    /// When not blank, proxies are matched by their InjectName instead of trackName, both in
    /// FindProxySubject and in the proxySubjectChanged handler.
    /// </summary>
    [SerializeField][Tooltip("Additional Filter after TrackName to determine which proxy to bind if there are more with same trackName. Empty to auto-select first available")]
    private string proxySubjectSpecificInjectName = "";

    /// <summary>
    /// Gives the object to bind before type conversion; Override falls back to this GameObject when
    /// unset, and ProxySubject returns the found proxy's own BindTargetObject, so the proxy's
    /// location setting decides the object, or null when no proxy matches.
    /// </summary>
    public UnityEngine.Object BindTargetObject
    {
        get
        {
            switch (bindTargetLocation)
            {
                case BindTargetLocation.Self:
                    return gameObject;
                case BindTargetLocation.Override:
                    if (bindTargetOverride == null)
                        return gameObject;
                    return bindTargetOverride;
                case BindTargetLocation.ProxySubject:
                    var proxy = FindProxySubject();
                    if (proxy == null)
                        return null;
                    else return proxy.BindTargetObject;
            }
            // Reached only for a value outside the three declared locations.
            return null;
        }
    }

    /// <summary>
    /// Shared by all instances across scenes; Proxy-mode binders add themselves on enable and every
    /// binder removes itself on disable.
    /// </summary>
    public static List<DynamicTimelineBinder> proxySubjects = new List<DynamicTimelineBinder>();
    /// <summary>
    /// Raised with a proxy's trackName and InjectName right after that proxy adds itself to
    /// proxySubjects.
    /// </summary>
    public static event Action<string, string> proxySubjectChanged;

    /// <summary>
    /// Assigned in OnEnableEx and not serialized, so it is null before enable and stays null for
    /// Proxy-mode binders, which makes UpdateBinding and the Update polling do nothing.
    /// </summary>
    [NonSerialized]
    public PlayableDirector playableDirector;
    /// <summary>
    /// Timeline that bindings are written against; set by SetTargetTimeline and compared with the
    /// director's current asset in UpdatePlayableDirector.
    /// </summary>
    [NonSerialized]
    public TimelineAsset _targetTimeline;
    /// <summary>
    /// Stops InitialDestination from re-reading the director's asset after the first
    /// SetTargetTimeline call.
    /// </summary>
    private bool initiallySet = false;
    private bool subscribedToProxyChanges = false;

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        if (bindTargetLocation == BindTargetLocation.ProxySubject)
        {
            subscribedToProxyChanges = true;
            proxySubjectChanged += DynamicTimelineBinder_proxySubjectChanged;
        }

        if (bindMode == BindMode.Proxy)
        {
            proxySubjects.Add(this);
            // The instance is added before notifying, so listeners running UpdateBinding can
            // already find it through FindProxySubject.
            proxySubjectChanged?.Invoke(trackName, InjectName);
            return;
        }

        // GetComponentInParent also checks this GameObject, so a director on the same object is
        // found.
        playableDirector = GetComponentInParent<PlayableDirector>();
    }

    /// <summary>
    /// Prefers a proxy in the same scene, compared by scene name, and falls back to any scene;
    /// matching uses trackName when proxySubjectSpecificInjectName is blank, otherwise InjectName.
    /// Destroyed entries and this instance are skipped, and list order decides among several
    /// matches.
    /// </summary>
    public DynamicTimelineBinder FindProxySubject()
    {
        if (this.IsNull())
            return null;

        var proxySubject = proxySubjects.FirstOrDefault(x => x != null && x != this && x.gameObject.scene.name == gameObject.scene.name && (string.IsNullOrWhiteSpace(proxySubjectSpecificInjectName) ? x.trackName == trackName : x.InjectName == proxySubjectSpecificInjectName));

        if (proxySubject == null)
            proxySubject = proxySubjects.FirstOrDefault(x => x != null && x != this && (string.IsNullOrWhiteSpace(proxySubjectSpecificInjectName) ? x.trackName == trackName : x.InjectName == proxySubjectSpecificInjectName));

        return proxySubject;
    }

    /// <summary>
    /// List.Remove and event removal do nothing when the instance was never added or subscribed, so
    /// this runs the same for every bind mode.
    /// </summary>
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        subscribedToProxyChanges = false;
        proxySubjects.Remove(this);
        proxySubjectChanged -= DynamicTimelineBinder_proxySubjectChanged;
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // EditorOnly binders get no pass here.
        if (bindFrequency == BindFrequency.EditorOnly)
            return;

        UpdateBinding();
    }

    /// <summary>
    /// Converts BindTargetObject to something assignable to outputType. A GameObject output needs a
    /// GameObject; a Component output takes the object if it already fits, or else calls
    /// GetComponent on it; a ScriptableObject output needs a ScriptableObject; an interface is
    /// looked up with GetComponent on a GameObject or accepted directly if implemented. Example: a
    /// Self target with outputType Animator returns gameObject.GetComponent(Animator). Any other
    /// pairing gives null.
    /// </summary>
    public UnityEngine.Object GetBindTargetReference(Type outputType)
    {
        var result = BindTargetObject;
        if (result == null)
            return null;

        var t = result.GetType();
        if (typeof(GameObject).IsAssignableFrom(outputType))
        {
            if (typeof(GameObject).IsAssignableFrom(t))
                return result;
        }
        else if (typeof(Component).IsAssignableFrom(outputType))
        {
            if (typeof(Component).IsAssignableFrom(t))
                return outputType.IsAssignableFrom(t) ? result : (result as Component).GetComponent(outputType);
            else if (typeof(GameObject).IsAssignableFrom(t))
                return (result as GameObject).GetComponent(outputType);
        }
        else if (typeof(ScriptableObject).IsAssignableFrom(outputType))
        {
            if (typeof(ScriptableObject).IsAssignableFrom(t))
                return result;
        }
        else if (outputType.IsInterface)
        {
            if (typeof(GameObject).IsAssignableFrom(t))
                return (result as GameObject).GetComponent(outputType);
            else if (outputType.IsAssignableFrom(t))
                return result;
        }
        return null;
    }

    /// <summary>
    /// Scans outputs named trackName for one whose director binding is already, by reference, this
    /// binder's converted target. It returns that binding and the target, or a default
    /// PlayableBinding and null, which UpdateBinding reads as not yet bound.
    /// </summary>
    public PlayableBinding GetCurrentlyBoundTrackOutput(TimelineAsset timeline, out UnityEngine.Object bindTargetReference)
    {
        foreach (var binding in timeline.outputs)
        {
            if (binding.sourceObject == null)
                continue;

            if (binding.streamName != trackName)
                continue;

            bindTargetReference = GetBindTargetReference(binding.outputTargetType);
            if (bindTargetReference == null)
                continue;

            var currentBound = GetBoundObjectReference(binding);
            if (ReferenceEquals(currentBound, bindTargetReference))
            {
                return binding;
            }
        }
        bindTargetReference = null;
        return new PlayableBinding();
    }

    /// <summary>
    /// Clip counterpart: for each track named trackName it reads the exposed reference of clip
    /// _clipIdx and returns the clip whose director reference value already is this binder's
    /// target, or null with a null target otherwise.
    /// </summary>
    public TimelineClip GetCurrentlyBoundClipExposedReference(TimelineAsset timeline, out UnityEngine.Object bindTargetReference)
    {
        foreach (var track in timeline.GetOutputTracks().Where(x => x.name == trackName))
        {
            var clips = track.GetClips();
            if (_clipIdx >= 0 && _clipIdx < clips.Count())
            {
                var clip = clips.ElementAt(_clipIdx);

                if (GetExposedPropertyName(clip, out PropertyName name, out Type type))
                {
                    bindTargetReference = GetBindTargetReference(type);
                    if (bindTargetReference == null)
                        continue;

                    var currentBound = GetBoundObjectReference(name);
                    if (ReferenceEquals(currentBound, bindTargetReference))
                    {
                        return clip;
                    }
                }
            }
        }
        bindTargetReference = null;
        return null;
    }

    /// <summary>
    /// Returns the director's generic binding for the output's track asset, or null without a
    /// director or track asset.
    /// </summary>
    public UnityEngine.Object GetBoundObjectReference(PlayableBinding binding)
    {
        if (playableDirector == null || binding.sourceObject == null)
            return null;

        return playableDirector.GetGenericBinding(binding.sourceObject);
    }

    /// <summary>
    /// A default PropertyName gives null without querying the director's reference table.
    /// </summary>
    public UnityEngine.Object GetBoundObjectReference(PropertyName propertyName)
    {
        if (playableDirector == null || propertyName == default)
            return null;

        return playableDirector.GetReferenceValue(propertyName, out var result);
    }

    /// <summary>
    /// Chooses an output by bindMode, where an empty output is one whose director binding is null.
    /// A default PlayableBinding, whose streamName is empty, means no match; clip modes and Proxy
    /// always get it because they have no case here.
    /// </summary>
    public PlayableBinding GetAvailableTargetTrackOutput(TimelineAsset timeline)
    {
        var result = new PlayableBinding();
        switch (bindMode)
        {
            case BindMode.First_Track:
                result = timeline.outputs.FirstOrDefault(x => x.streamName == trackName);
                break;
            case BindMode.Empty_Track:
                result = timeline.outputs.FirstOrDefault(x => x.streamName == trackName && GetBoundObjectReference(x) == null);
                break;
            case BindMode.PreferEmpty_Track:
                result = timeline.outputs.FirstOrDefault(x => x.streamName == trackName && GetBoundObjectReference(x) == null);
                // FirstOrDefault returned the default struct, so no empty track named trackName
                // exists.
                if (string.IsNullOrEmpty(result.streamName))
                {
                    result = timeline.outputs.FirstOrDefault(x => x.streamName == trackName);
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Walks the tracks named trackName in order and checks clip _clipIdx of each. FirstTrack mode
    /// returns the first such clip with a readable exposed field. The Empty modes return the first
    /// clip whose name the director reports as valid and which holds null, and PreferEmpty
    /// otherwise falls back to the first clip seen. Example: if clip 0 is bound on the first track
    /// and empty on the second, both Empty modes return the second track's clip. Requires
    /// playableDirector, which UpdateBinding checks first.
    /// </summary>
    public TimelineClip GetAvailableTargetClip(TimelineAsset timeline)
    {
        TimelineClip first = null;
        foreach (var track in timeline.GetOutputTracks().Where(x => x.name == trackName))
        {
            var clips = track.GetClips();
            if (_clipIdx >= 0 && _clipIdx < clips.Count())
            {
                var clip = clips.ElementAt(_clipIdx);

                if (GetExposedPropertyName(clip, out PropertyName name, out Type type))
                {
                    switch (bindMode)
                    {
                        case BindMode.FirstTrack_ClipExposedReference:
                            {
                                return clip;
                            }
                        case BindMode.PreferEmpty_ClipExposedReference:
                            {
                                var contained = playableDirector.GetReferenceValue(name, out bool isValid);
                                if (contained == null && isValid)
                                {
                                    return clip;
                                }
                                else if (first == null)
                                {
                                    first = clip;
                                }

                                break;
                            }
                        case BindMode.Empty_ClipExposedReference:
                            {
                                var contained = playableDirector.GetReferenceValue(name, out bool isValid);
                                if (contained == null && isValid)
                                {
                                    return clip;
                                }
                                break;
                            }
                    }
                }
            }
        }
        return first;
    }

    /// <summary>
    /// Proxy mode and any unlisted value get an empty string.
    /// </summary>
    public string GetNoBindTargetAvailableErrorMessage()
    {
        switch (bindMode)
        {
            case BindMode.First_Track:
            case BindMode.PreferEmpty_Track:
                return $"Track with Name {trackName.Quoted()} not found!";
            case BindMode.Empty_Track:
                return $"Empty Track with Name {trackName.Quoted()} not found!";
            case BindMode.FirstTrack_ClipExposedReference:
            case BindMode.PreferEmpty_ClipExposedReference:
            case BindMode.Empty_ClipExposedReference:
                return "No suitable Clip found!";
        }

        return "";
    }

    /// <summary>
    /// Uses reflection to read the clip's asset, then the field named _exposedReferenceFieldName on
    /// that asset, then the field's exposedName. Returns false when the asset type has no such
    /// field. Otherwise exposedType is the field's generic argument, for example GameObject for
    /// ExposedReference&lt;GameObject&gt;, and propertyName is the key for the director's reference
    /// table.
    /// </summary>
    public bool GetExposedPropertyName(TimelineClip clip, out PropertyName propertyName, out Type exposedType)
    {
        propertyName = default;
        exposedType = null;

        if (trackAssetClipProperty == null || trackAssetClipProperty.PropertyType != clip.GetType())
        {
            trackAssetClipProperty = ReflectionExtensions.GetProperty(clip.GetType(), "asset", false).property;
        }
        var clipAsset = trackAssetClipProperty.GetValue(clip) as PlayableAsset;

        // Looks the field up again when the configured name changed or the cached field's
        // declaring type is not a base of the current asset type.
        if (clipExposedReferenceField == null || clipExposedReferenceField.Name != _exposedReferenceFieldName || !clipExposedReferenceField.DeclaringType.IsAssignableFrom(clipAsset.GetType()))
        {
            clipExposedReferenceField = ReflectionExtensions.GetField(clipAsset.GetType(), _exposedReferenceFieldName, false).field;
        }

        if (clipExposedReferenceField == null)
            return false;

        var value = clipExposedReferenceField.GetValue(clipAsset);

        var referenceType = clipExposedReferenceField.FieldType;
        // Expects a generic ExposedReference<T> field; GenericTypeArguments[0] is T.
        exposedType = referenceType.GenericTypeArguments[0];

        if (exposedReferenceNameField == null || exposedReferenceNameField.FieldType != referenceType)
        {
            exposedReferenceNameField = ReflectionExtensions.GetField(referenceType, "exposedName", false).field;
        }
        // value is the boxed ExposedReference read from the asset, and its exposedName is unboxed
        // as a PropertyName.
        propertyName = (PropertyName)exposedReferenceNameField.GetValue(value);
        return true;
    }

    public void UpdateBinding()
    {
        // Proxy binders, and binders with no track name or no director, never write bindings.
        if (bindMode == BindMode.Proxy || string.IsNullOrEmpty(trackName) || playableDirector == null)
            return;

        SetTargetTimeline();

        if (_targetTimeline == null)
            return;
        // No proxy yet: the pass ends, and a later proxySubjectChanged starts another one.
        if (bindTargetLocation == BindTargetLocation.ProxySubject && BindTargetObject == null)
            return;

        if (bindMode >= BindMode.FirstTrack_ClipExposedReference)
        {
            // A binding that already points at this target ends the pass, so the binder is not
            // moved to a different track or clip.
            GetCurrentlyBoundClipExposedReference(_targetTimeline, out UnityEngine.Object currentClipTarget);
            if (currentClipTarget != null)
                return;

            var availableClip = GetAvailableTargetClip(_targetTimeline);
            if (availableClip == null)
                return;

            if (!GetExposedPropertyName(availableClip, out PropertyName name, out Type type))
                return;
            var bindTargetReference = GetBindTargetReference(type);
            if (bindTargetReference == null)
                return;

            var currentlyBoundReference = GetBoundObjectReference(name);
            // A different object already in the slot is replaced after a warning; the same
            // reference is written again without a warning.
            if (currentlyBoundReference != null && !ReferenceEquals(currentlyBoundReference, bindTargetReference))
            {
                Debug.LogWarningFormat(this, "ClipExposedReference with Name {0} is already bound! Binding gets overwritten!", _exposedReferenceFieldName);
            }

            playableDirector.SetReferenceValue(name, bindTargetReference);
        }
        else
        {
            GetCurrentlyBoundTrackOutput(_targetTimeline, out UnityEngine.Object currentTrackTarget);
            if (currentTrackTarget != null)
                return;

            PlayableBinding trackOutput = GetAvailableTargetTrackOutput(_targetTimeline);
            // An empty stream name is the no-match result from GetAvailableTargetTrackOutput.
            if (string.IsNullOrEmpty(trackOutput.streamName))
                return;

            var bindTargetReference = GetBindTargetReference(trackOutput.outputTargetType);
            if (bindTargetReference == null)
                return;

            var currentlyBoundReference = GetBoundObjectReference(trackOutput);
            if (currentlyBoundReference != null && !ReferenceEquals(currentlyBoundReference, bindTargetReference))
            {
                Debug.LogWarningFormat(this, "Track with Name {0} is already bound! Binding gets overwritten!", trackName);
            }

            // The binding key is the track asset (sourceObject) of the chosen output.
            playableDirector.SetGenericBinding(trackOutput.sourceObject, bindTargetReference);
        }
    }

    /// <summary>
    /// Acts only on notifications that match this binder's filter: by track name when
    /// proxySubjectSpecificInjectName is blank, otherwise by inject name.
    /// </summary>
    private void DynamicTimelineBinder_proxySubjectChanged(string proxyTrackName, string proxyInjectName)
    {
        if (bindTargetLocation != BindTargetLocation.ProxySubject)
            return;

        if (string.IsNullOrWhiteSpace(proxySubjectSpecificInjectName))
        {
            if (proxyTrackName != trackName)
                return;
        }
        else
        {
            if (proxyInjectName != proxySubjectSpecificInjectName)
                return;
        }

        UpdateBinding();
    }

    /// <summary>
    /// Runs in edit mode as well, because the class is marked ExecuteAlways.
    /// </summary>
    private void Update()
    {
        using (TordeRelProfiling.Profile("DynamicTimelineBinder.UpdatePlayableDirector"))
        {
            UpdatePlayableDirector();
        }
    }

    /// <summary>
    /// Polls for a timeline swap. A rebind happens only for a non-proxy DestinationChanges binder
    /// that has a director whose playableAsset is no longer the cached _targetTimeline. In play
    /// mode it waits until IsInitialized reports true.
    /// </summary>
    private void UpdatePlayableDirector()
    {
        if (Application.isPlaying && !this.IsInitialized())
            return;

        if (bindMode == BindMode.Proxy)
            return;

        if (bindFrequency != BindFrequency.DestinationChanges)
            return;

        if (playableDirector == null)
            return;

        if (_targetTimeline == playableDirector.playableAsset)
            return;

        UpdateBinding();
    }

    /// <summary>
    /// InitialDestination reads the director's TimelineAsset only on the first call and keeps it;
    /// in play mode it logs an error on each call while no timeline is set. DestinationChanges
    /// reads the asset on every call, and EditorOnly leaves _targetTimeline as it is. A
    /// playableAsset that is not a TimelineAsset counts as none.
    /// </summary>
    public void SetTargetTimeline()
    {
        switch (bindFrequency)
        {
            case BindFrequency.InitialDestination:
                if (!initiallySet)
                {
                    _targetTimeline = playableDirector == null ? null : playableDirector.playableAsset as TimelineAsset;
                }
                if (_targetTimeline == null)
                {
                    if (Application.isPlaying)
                    {
                        if (playableDirector == null)
                        {
                            Debug.LogError("PlayableDirector not found. Will never bind to track.", this);
                        }
                        else
                        {
                            Debug.LogError("PlayableDirector has no \"TimelineAsset\" set. Will never bind to track", this);
                        }
                    }
                }

                break;
            case BindFrequency.DestinationChanges:
                _targetTimeline = playableDirector == null ? null : playableDirector.playableAsset as TimelineAsset;
                break;
        }

        initiallySet = true;
    }


}
