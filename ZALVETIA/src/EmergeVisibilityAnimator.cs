/// <summary>
/// Resets and then fires the emerge trigger, and evaluates the animator at once.
/// EmergeAnimationFinished ends the animation.
/// </summary>
public class EmergeVisibilityAnimator : AVisibilityAnimator_Generic {
	protected override void StartSync() {
		animator.ResetTrigger("emerge");
		animator.SetTrigger("emerge");

		animator.Update(0);
	}

	public virtual void EmergeAnimationFinished() {
		AnimationFinished();
	}
}
