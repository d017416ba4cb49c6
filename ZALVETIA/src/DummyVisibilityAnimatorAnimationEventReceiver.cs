/*
 * No-op methods named like the animators' finish callbacks, so calls by those names do nothing.
 */
using UnityEngine;

public class DummyVisibilityAnimatorAnimationEventReceiver : MonoBehaviour {
	public void EmergeAnimationFinished() {}
	public void VanishAnimationFinished() {}
}
