using UnityEngine;

/// <summary>
/// Goal met while the target's up axis leans, about the given axis, by an angle within the range.
/// </summary>
public class FinishCriteria_AngleRange : ALevelFinishCriteria
{
  [SerializeField] private Transform target = default;
  [SerializeField] private Vector3 axis = Vector3.forward;
  [SerializeField] private float minAngle = -10f;
  [SerializeField] private float maxAngle = 10f;

  public float SignedAngle => Vector3.SignedAngle( Vector3.up, target.up, axis );

  /// <summary>
  /// The signed angle scaled to -1..1, where ±1 is a half turn.
  /// </summary>
  public float SignedAngleMinus1Plus1 => SignedAngle / 180f;

  public override void UpdateAchieved()
  {
    base.UpdateAchieved();

    if( !this.ShouldUpdateAchieved )
      return;

    var angle = SignedAngle;
    this.Achieved = angle >= minAngle && angle <= maxAngle;
  }
}
