/// <summary>
/// Shown only while its OptionsViewCreator source reports something to apply.
/// </summary>
public class ApplyOptionsButtonVisibility : ZALVETIA.Essentials.Visibility<OptionsViewCreator>
{
	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		SetVisible(Source.SomethingToApply(), false);
	}
}
