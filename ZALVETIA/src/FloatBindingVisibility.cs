/*
 * Shows the object when the float binding's value satisfies at least one selector in visibleOn. An
 * empty list hides it while the binding is bound, and an unbound binding passes invert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials;

public class FloatBindingVisibility : Visibility<IBinding<float>> {

	[Serializable]
	public class FloatSelector {
		public enum SelectorEnum {
			Exact,
			GreaterEquals,
			SmallerEquals,
			Range
		}


		[SerializeField]
		SelectorEnum selector;
		[SerializeField]
		float value1;

		[SerializeField]
		float value2;


		public bool Match(float value) {
			// All bounds are inclusive. Range matches only when value1 <= value2: with value1 5
			// and value2 2, nothing matches.
			switch (selector) {
				case SelectorEnum.Exact:
					// Exact uses float ==, so 0.30000001 does not match 0.3.
					return value1 == value;
				case SelectorEnum.GreaterEquals:
					return value >= value1;
				case SelectorEnum.SmallerEquals:
					return value <= value1;
				case SelectorEnum.Range:
					return value >= value1 && value <= value2;

			}

			// An enum value outside the four cases never matches.
			return false;
		}

		public FloatSelector() { }

		public FloatSelector(SelectorEnum selector, float value1, float value2) {
			this.selector = selector;
			this.value1 = value1;
			this.value2 = value2;
		}

	}

	[SerializeField]
	List<FloatSelector> visibleOn = new List<FloatSelector>();

	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if (Source.IsBound == false) {
			SetVisible(invert);
			return;
		}

		// Any stops at the first selector that matches.
		SetVisible(visibleOn.Any(x => x.Match(Source.Data)));
	}
}
