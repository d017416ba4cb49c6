/*
 * Shows the localized field name of the AOptionEntry set as Source, looking up its key through
 * Localizer.Text.
 */
using ZALVETIA.Essentials;

public class OptionFieldNameTextSetter : UIText_Localized<AOptionEntry>
{
	protected override string GetText()
	{
		return Localizer.Text(Source.FieldNameLokaString);
	}
}
