/*
 * Converts between an angular velocity and the time derivative of a rotation quaternion, and uses
 * that relation to step a rotation forward in time or to damp a rotation toward a target.
 */
using UnityEngine;

public static class QuaternionUtil
{
    /// <summary>
    /// Computes dq/dt = 0.5 * w * q, with the angular velocity as a pure quaternion of zero scalar
    /// part multiplied on the left of the current rotation.
    /// </summary>
    public static Quaternion AngVelToDeriv(Quaternion Current, Vector3 AngVel)
    {
        var Spin = new Quaternion(AngVel.x, AngVel.y, AngVel.z, 0f);
        var Result = Spin * Current;
        return new Quaternion(0.5f * Result.x, 0.5f * Result.y, 0.5f * Result.z, 0.5f * Result.w);
    }
    /// <summary>
    /// Inverts AngVelToDeriv: angular velocity = 2 * dq/dt * inverse(q), keeping only the vector
    /// part.
    /// </summary>
    public static Vector3 DerivToAngVel(Quaternion Current, Quaternion Deriv)
    {
        var Result = Deriv * Quaternion.Inverse(Current);
        return new Vector3(2f * Result.x, 2f * Result.y, 2f * Result.z);
    }


    ///   Use this if you want to simulate a rotaiton (e.g. physics simulation)
    public static Quaternion IntegrateRotation(Quaternion Rotation, Vector3 AngularVelocity, float DeltaTime)
    {
        // A zero or negative step returns the input rotation unchanged.
        if (DeltaTime < Mathf.Epsilon)
        {
            return Rotation;
        }

        // One explicit Euler step on the four components; renormalising afterwards brings the
        // result back to unit length, which the linear step drifts away from.
        var Deriv = AngVelToDeriv(Rotation, AngularVelocity);
        var Pred = new Vector4(
            Rotation.x + Deriv.x * DeltaTime,
            Rotation.y + Deriv.y * DeltaTime,
            Rotation.z + Deriv.z * DeltaTime,
            Rotation.w + Deriv.w * DeltaTime)
            .normalized;

        return new Quaternion(Pred.x, Pred.y, Pred.z, Pred.w);
    }

    ///     Use this if you want to chase after a target rotation 
    public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float time)
    {
        // Time.deltaTime is also read inside Mathf.SmoothDamp; on a zero-time frame both rot and
        // the caller-held deriv stay untouched.
        if (Time.deltaTime < Mathf.Epsilon)
            return rot;

        // account for double-cover
        var Dot = Quaternion.Dot(rot, target);
        // q and -q are the same rotation, so moving the target into rot's hemisphere makes the
        // per-component damping take the shorter arc; a dot of exactly 0 also flips.
        var Multi = Dot > 0f ? 1f : -1f;
        target.x *= Multi;
        target.y *= Multi;
        target.z *= Multi;
        target.w *= Multi;

        // smooth damp (nlerp approx)
        var Result = new Vector4(
            Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time),
            Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time),
            Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time),
            Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time)
        ).normalized;

        // ensure deriv is tangent
        var derivError = Vector4.Project(new Vector4(deriv.x, deriv.y, deriv.z, deriv.w), Result);
        // Removing deriv's part along the new unit rotation keeps the carried velocity tangent to
        // the unit sphere, so the next call does not push the components off unit length.
        deriv.x -= derivError.x;
        deriv.y -= derivError.y;
        deriv.z -= derivError.z;
        deriv.w -= derivError.w;

        return new Quaternion(Result.x, Result.y, Result.z, Result.w);
    }
}
