/*
 * Button that, when clicked, plays the state-dependent sequence of the point of interest held by a
 * named binding. That binding is resolved during the awake phase.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
	public class PlayPointOfInterestSequenceForCurrentStateButton : CSButton
	{
		[Inject, SerializeField]
		IBinding<PointOfInterest> highlightedPointOfInterestBinding = null;

		[SerializeField]
		string highlightedPointOfInterestBindingName = null;

		protected override IEnumerable AwakeEx()
		{
			return WaitAll(
				base.AwakeEx(),
				GetService(out highlightedPointOfInterestBinding, highlightedPointOfInterestBindingName));
		}

		protected override void OnClicked()
		{
			// Nothing happens when no point of interest is highlighted or when it lacks a
			// PointOfInterestStateSequencePlayer.
			if (!highlightedPointOfInterestBinding.IsBound)
				return;

			var poiStateSequencePlayer = highlightedPointOfInterestBinding.Data.GetComponent<PointOfInterestStateSequencePlayer>();
			if (poiStateSequencePlayer == null)
				return;

			poiStateSequencePlayer.PlaySequence();
		}
	}
}
