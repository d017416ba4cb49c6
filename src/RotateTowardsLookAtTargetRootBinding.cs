/*
 * Holds the point of interest a character should face and turns the object's world yaw toward it
 * whenever the value changes. Every setter records speed, counter-rotation and target-override
 * settings, stores the value, then calls BoundDataChanges. That call cancels any running turn and
 * may start a new async RotateTowards run, which advances one step per awaited Task.Yield. When
 * constraints are active, returning to the default blends RotationConstraint weights; otherwise
 * the transform is rotated by at most MaxRotationDeltaPerSec degrees per second.
 * RotateTowardsEnded tells listeners whether a run finished or was cancelled.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using UnityEngine.Animations;

public class RotateTowardsLookAtTargetRootBinding : RootBinding<TelroDex.PointOfInterest>
{
    [SerializeField] ConstraintsIndexWeightHandler constraintsHandler;
    public delegate void OnRotateTowardsEnded(TelroDex.PointOfInterest target, bool cancelled);
    public event OnRotateTowardsEnded RotateTowardsEnded;
    /// <summary>
    /// Default turn speed in degrees per second, used whenever a setter gets no positive speed.
    /// </summary>
    [SerializeField] float _maxRotationDeltaPerSec = 500;
    bool _counterRotateOnDefaultBinding;
    
    /// <summary>
    /// Speed of the current turn. Set keeps the previous value unless it is zero or negative.
    /// </summary>
    public float MaxRotationDeltaPerSec { get; set; }
    bool UsesConstraints => constraintsHandler != null && constraintsHandler.Active;
    /// <summary>
    /// Reads true whenever constraints are in use, whatever flag was stored, so clearing the target
    /// still starts a return turn.
    /// </summary>
    bool CounterRotateOnDefaultBinding { get => UsesConstraints || _counterRotateOnDefaultBinding; set => _counterRotateOnDefaultBinding = value; }

    public override void Set(TelroDex.PointOfInterest data)
    {
        // Unlike the SetImmediate overloads, Set keeps the previous speed, counter-rotate flag and
        // target override, but it still stores the value at once through base.SetImmediate.
        if(MaxRotationDeltaPerSec <= 0)
            MaxRotationDeltaPerSec = _maxRotationDeltaPerSec;

        // Captured before storing, so a cancelled turn is reported with the target it was
        // approaching.
        var old = Data;
        base.SetImmediate(data);
        BoundDataChanges(old, data);
    }
    public override void SetImmediate(TelroDex.PointOfInterest data)
    {
        // Resets the speed and override to their defaults; assigning the stored flag to itself
        // leaves the counter-rotate choice unchanged.
        MaxRotationDeltaPerSec = _maxRotationDeltaPerSec;
        CounterRotateOnDefaultBinding = _counterRotateOnDefaultBinding;
        _targetOverride       = null;

        var old = Data;
        base.SetImmediate(data);
        BoundDataChanges(old, data);
    }
    public void SetImmediate(TelroDex.PointOfInterest data, float maxRotationDelta, Transform targetOverride = null)
    {
        // A zero or negative speed falls back to the serialized default, so -1 gives 500 with the
        // default setting.
        MaxRotationDeltaPerSec = maxRotationDelta <= 0 ? _maxRotationDeltaPerSec : maxRotationDelta;
        CounterRotateOnDefaultBinding = _counterRotateOnDefaultBinding;
        _targetOverride        = targetOverride;

        var old = Data;
        base.SetImmediate(data);
        BoundDataChanges(old, data);
    }

    public void SetImmediate(TelroDex.PointOfInterest data, bool counterRotateOnDefaultValueSet, Transform targetOverride = null)
    {
        MaxRotationDeltaPerSec = _maxRotationDeltaPerSec;
        CounterRotateOnDefaultBinding = counterRotateOnDefaultValueSet;
        _targetOverride        = targetOverride;

        var old = Data;
        base.SetImmediate(data);
        BoundDataChanges(old, data);
    }

    public void SetImmediate(TelroDex.PointOfInterest data, float maxRotationDelta, bool counterRotateOnDefaultValueSet, Transform targetOverride = null)
    {
        MaxRotationDeltaPerSec = maxRotationDelta <= 0 ? _maxRotationDeltaPerSec : maxRotationDelta;
        CounterRotateOnDefaultBinding = counterRotateOnDefaultValueSet;
        _targetOverride        = targetOverride;

        var old = Data;
        base.SetImmediate(data);
        BoundDataChanges(old, data);
    }

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        // Seeds the rest yaw from the Euler angle; the first turn toward a target overwrites it
        // using GetConsistentWorldYAngle.
        initialRotationY = transform.eulerAngles.y;
    }

    protected override void OnDisableEx()
    {
        // A running turn is cancelled and reported with the currently bound value as its target.
        if(cts != null)
        {
            cts?.Cancel();
            cts = null;
            RotateTowardsEnded?.Invoke(Data, true);
        }

        base.OnDisableEx();
    }

    protected void BoundDataChanges(TelroDex.PointOfInterest before, TelroDex.PointOfInterest after)
    {
        if(cts != null)
        {
            cts.Cancel();
            cts = null;
            RotateTowardsEnded?.Invoke(before, true);
        }

        // A new run starts for a non-null target, but for a cleared value only when
        // counter-rotation applies. Otherwise clearing just stops the current turn.
        if(after != null || CounterRotateOnDefaultBinding)
        {
            cts = new CancellationTokenSource();
            RotateTowards(after, cts.Token);
        }
    }

    bool                    initialYSet;
    Transform               _targetOverride;
    /// <summary>
    /// An override transform takes precedence over the bound point of interest's transform; the
    /// result is null when nothing is bound.
    /// </summary>
    Transform               Target => IsBound ? _targetOverride == null ? Data.transform : _targetOverride : null;
    CancellationTokenSource cts;
    float                   initialRotationY;

    async void RotateTowards(TelroDex.PointOfInterest target, CancellationToken token)
    {
        try
        {
            // Yielding first lets the setter return, so a change made right after can cancel this
            // run before it does any work.
            await Task.Yield();
            if(token.IsCancellationRequested)
                return;
            var targetRotationY = 0f;
            var lastRotationY = 0f;

            if(target != null)
            {
                // The rest yaw is captured only on the first turn after a return, so chained
                // targets still come back to the heading held before the first of them.
                if(!initialYSet)
                {
                    initialRotationY = transform.GetConsistentWorldYAngle();
                    initialYSet      = true;
                }

                var dir = Target.transform.position - transform.position;
                targetRotationY = dir.GetConsistentWorldYAngle();
            }
            else
            {
                initialYSet     = false;
                targetRotationY = initialRotationY;
            }

            // When facing a target, the rotation constraints are switched off so the manual turn
            // below can drive the yaw. When returning, they are instead locked at the current
            // rotation and their weight is blended up to 1, and the run ends without the manual
            // turn.
            if(UsesConstraints)
            {
                if(target != null)
                {
                    for(int i = 0; i < constraintsHandler.Constraints.Length; i++)
                    {
                        var con = constraintsHandler.Constraints[i];
                        if(con is RotationConstraint rot)
                        {
                            rot.constraintActive = false;
                            rot.weight           = 0;
                        }
                    }
                }
                else
                {
                    try
                    {
                        for(int i = 0; i < constraintsHandler.Constraints.Length; i++)
                        {
                            var con = constraintsHandler.Constraints[i];
                            if(con is RotationConstraint rot)
                            {
                                rot.locked           = false;
                                rot.rotationAtRest   = transform.rotation.eulerAngles;
                                rot.locked           = true;
                                rot.constraintActive = true;
                            }
                        }

                        float currentTime                = 0;
                        var   deltaAngleCurrentToTarget  = Mathf.Abs(Mathf.DeltaAngle(transform.GetConsistentWorldYAngle(), targetRotationY));
                        // The blend length scales with the remaining angle, so 90 degrees at 500
                        // degrees per second takes 0.18 seconds.
                        var   interpolationTime          = deltaAngleCurrentToTarget / MaxRotationDeltaPerSec;

                        while(!token.IsCancellationRequested)
                        {
                            currentTime += Time.deltaTime;

                            var t = currentTime / interpolationTime;

                            for(int i = 0; i < constraintsHandler.Constraints.Length; i++)
                            {
                                var con = constraintsHandler.Constraints[i];
                                if(con is RotationConstraint rot)
                                {
                                    rot.constraintActive = true;
                                    rot.weight           = Mathf.Clamp01(t);
                                }
                            }

                            if(t >= 1 || token.IsCancellationRequested)
                                break;

                            await Task.Yield();
                        }
                    }
                    finally
                    {
                        // Leaves every rotation constraint active at full weight, even when the
                        // blend was cancelled partway.
                        for(int i = 0; i < constraintsHandler.Constraints.Length; i++)
                        {
                            var con = constraintsHandler.Constraints[i];
                            if(con is RotationConstraint rot)
                            {
                                rot.constraintActive = true;
                                rot.weight           = 1;
                            }
                        }
                    }

                    return;
                }
            }

            // The CounterRotate found in the parents has its LateUpdate called by hand before the
            // first reading and after each yielded step, so the loop measures yaw after that call.
            var counterRotateComponent = GetComponentInParent<CounterRotate>();
            
            if (counterRotateComponent != null)
                counterRotateComponent.LateUpdate();

            lastRotationY = transform.GetConsistentWorldYAngle();

            while(true)
            {
                var currentRotationY = transform.GetConsistentWorldYAngle();
                var deltaAngle       = Mathf.DeltaAngle(currentRotationY, targetRotationY);

                // Finishes once within 0.1 degrees of the target.
                if(Mathf.Abs(deltaAngle) <= 0.1f)
                    break;

                // If the yaw moved more than 0.1 degrees since this loop last set it, something
                // else rotated the object in between, and the run ends as a normal finish.
                if(Mathf.Abs(Mathf.DeltaAngle(lastRotationY, currentRotationY)) > 0.1f)
                    break;

                var maxRotationAngle = MaxRotationDeltaPerSec * Time.deltaTime;
                // MoveTowardsAngle caps each step. At 500 degrees per second and a 0.02 second
                // frame the step is at most 10 degrees, so a 45 degree gap closes in five frames.
                var movementAngle    = Mathf.MoveTowardsAngle(currentRotationY, currentRotationY + deltaAngle, maxRotationAngle);
                
                // Multiplying on the right rotates about the object's local up axis by the yaw
                // difference.
                transform.rotation *= Quaternion.AngleAxis(movementAngle - currentRotationY, Vector3.up);
                lastRotationY      = transform.GetConsistentWorldYAngle();

                await Task.Yield();

                if(token.IsCancellationRequested)
                    break;

                if (counterRotateComponent != null)
                    counterRotateComponent.LateUpdate();
            }
        }
        finally
        {
            // Only the run that still owns cts disposes it; a cancelled run's source was already
            // cleared or replaced by the code that cancelled it.
            if(cts != null && cts.Token == token)
            {
                cts?.Dispose();
                cts = null;
            }

            // Reports a normal end; a cancelled run is reported by the code that cancels it.
            if(!token.IsCancellationRequested)
                RotateTowardsEnded?.Invoke(target, false);
        }
    }
}
