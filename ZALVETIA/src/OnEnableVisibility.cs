/*
 * Sets the object visible on every service change and skips the base implementation.
 */
using ZALVETIA.Essentials;

public class OnEnableVisibility : Visibility {

	protected override void OnServiceChanged() {
		SetVisible(true);
	}
}
