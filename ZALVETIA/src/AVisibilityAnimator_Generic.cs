using System.Collections;
using UnityEngine;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;

/// <summary>
/// Plays the animation through the Animator on this GameObject: StartSync fires the trigger, and
/// the animation event at its end calls AnimationFinished, which ends the synchronization.
/// </summary>
public abstract class AVisibilityAnimator_Generic : AVisibilityAnimator {
	protected Animator animator;

	protected override IEnumerable AwakeEx() {
		yield return base.AwakeEx();

		animator = GetComponent<Animator>();
	}

	protected abstract void StartSync();

	protected override IEnumerable Sync(SyncMode mode) {
		Playing = true;
		StartSync();

		while(Playing) {
			yield return null;
		}
	}
}
