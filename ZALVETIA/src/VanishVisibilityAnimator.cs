/// <summary>
/// Resets and then fires the vanish trigger, and evaluates the animator at once.
/// VanishAnimationFinished ends the animation.
/// </summary>
public class VanishVisibilityAnimator : AVisibilityAnimator_Generic {
	protected override void StartSync() {
		animator.ResetTrigger("vanish");
		animator.SetTrigger("vanish");

		animator.Update(0);
	}

	public void VanishAnimationFinished() {
		AnimationFinished();
	}
}
