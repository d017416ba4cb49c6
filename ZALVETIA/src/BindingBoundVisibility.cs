/*
 * Shows the object only while a named IBinding is bound, and re-checks on each Changed event. The
 * binding is looked up on enable when not already set, subscribed to while enabled and
 * unsubscribed on disable.
 */
using UnityEngine;
using ZALVETIA.Essentials;

public class BindingBoundVisibility : Visibility {
	[SerializeField]
	protected string SourceName;

	[Injected]
	protected IBinding Source;

	[SerializeField, Tooltip("true: try to inject IBinding. Visible false if not found\n" +
							 " false: force inject. Error if not found")]
	bool tryInject;

	bool changedEventRegistered;

	void RegisterChangedEvent() {
		// The flag keeps subscribe and unsubscribe paired, so repeated enables attach the handler
		// once.
		if (changedEventRegistered) {
			return;
		}

		// A failed lookup under tryInject leaves Source null, and nothing is subscribed.
		if (Source.IsNull()) {
			return;
		}

		changedEventRegistered = true;
		Source.Changed += Binding_Changed;
	}

	void UnregisterChangedEvent() {
		if(!changedEventRegistered) {
			return;
		}

		changedEventRegistered = false;

		if(Source.IsNull()) {
			return;
		}

		Source.Changed -= Binding_Changed;
	}

	protected override void OnEnableEx() {
		base.OnEnableEx();

		if(Source.IsNull()) {
			if(tryInject) {
				this.TryGetService(out Source, SourceName);
			} else {
				this.GetService(out Source, SourceName);
			}
		}

		RegisterChangedEvent();
	}

	protected override void OnDisableEx() {
		base.OnDisableEx();

		UnregisterChangedEvent();
	}

	void Binding_Changed(IDependencyObject obj) {
		OnServiceChanged();
	}

	/// <summary>
	/// Clearing Source makes the next enable look the binding up again.
	/// </summary>
	public void OnPoolableObjectDeactivated() {
		Source = null;
	}

	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		// Under tryInject, a binding that was not found hides the object.
		if (tryInject && Source.IsNull()) {
			SetVisible(false);
			return;
		}

		SetVisible(Source.IsBound);
	}
}
