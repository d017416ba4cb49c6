/*
 * Shows the bound world's name, localized through its key, or empty text while unbound.
 */
using ZALVETIA.Essentials;

public class WorldNameText : UIText_Localized<IBinding<World>>
{
    protected override string GetText()
    {
        if (!Source.IsBound)
        {
            return "";
        }

        return Localizer.Text(Source.Data.WorldNameLokaKey);
    }
}
