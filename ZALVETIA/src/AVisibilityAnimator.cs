/*
 * Base for animators that play a show or hide animation as a synchronized step started by a
 * caller. Playing pairs each start with a high-frame-rate request and each stop with its release.
 * Handlers on OnNextAnimationEnded fire once when the animation finishes and are then dropped.
 */
using System;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;

public abstract class AVisibilityAnimator : SyncInitializationBehaviour {

	[SerializeField]
	protected float delay;

	public event Action OnNextAnimationEnded;

	bool _playing;

	public float Delay {
		get {
			return delay;
		}
	}

	public bool Playing {
		get {
			return _playing;
		}
		protected set {
			// Returning on an unchanged value keeps the Begin and End frame-rate requests paired.
			if(_playing == value) {
				return;
			}

			_playing = value;

			if(_playing) {
				FrameRateController.BeginRequestHighFPS();
			} else {
				FrameRateController.EndRequestHighFPS();
			}
		}
	}

	protected override void OnEnableEx() {
		base.OnEnableEx();

		Playing = false;

		InterruptAndResetSyncronization();
	}

	protected override void OnDisableEx() {
		base.OnDisableEx();

		InterruptAndResetSyncronization();
		// Disabling counts as finishing, so handlers that are waiting still fire.
		AnimationFinished();
	}

	public void StartAnimation(InitializationBehaviour caller) {
		StartSyncronization(SyncMode.Auto, caller);
	}

	public virtual void Skip() {}

	public virtual void StopAnimation() {
		Playing = false;
		InterruptAndResetSyncronization();

		// Stopping drops pending handlers without invoking them.
		OnNextAnimationEnded = null;
	}

	protected virtual void AnimationFinished() {
		Playing = false;
		OnNextAnimationEnded?.Invoke();
		OnNextAnimationEnded = null;
	}
}
