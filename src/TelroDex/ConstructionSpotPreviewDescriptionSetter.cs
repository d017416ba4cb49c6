/*
 * Supplies the localized description of the bound construction spot, or an empty string when the
 * binding holds no spot.
 */
using ZALVETIA.Essentials;
using UnityEngine.SceneManagement;

namespace TelroDex
{
    public class ConstructionSpotPreviewDescriptionSetter : UIText_Localized<IBinding<ConstructionSpot>>
    {
        protected override string GetText()
        {
            ConstructionSpot constructionSpot = Source.Data;
            if (constructionSpot == null)
            {
                return string.Empty;
            }
            // Scene "Harbor" and spot "Crane" give the key "Harbor_Crane_Description".
            return Localizer.Text(SceneManager.GetActiveScene().name + "_" + constructionSpot.name + "_Description");
        }
    }
}
