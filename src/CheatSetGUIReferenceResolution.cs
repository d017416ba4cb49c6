/*
 * Exposes to the cheat GUI the reference resolution of CanvasScalers under this object's parent.
 * The value is read from the first scaler found and written to every scaler whose name lacks
 * "Cheat".
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CheatSetGUIReferenceResolution : MonoBehaviour
{
    [CheatGuiDisplayable]
    public string ReferenceResolution
    {
        get
        {
            var canvasScaler = transform.parent.GetComponentsInChildren<CanvasScaler>().FirstOrDefault();
            return canvasScaler.referenceResolution.ToString();
        }
        set
        {
            var res = value.Split(',');
            // Expects "width,height"; for example, "1920,1080" gives (1920, 1080). Input without a
            // comma throws on res[1], and any parts after the second are ignored.
            var resolution = new Vector2(CultureNeutralParse.Int(res[0]), CultureNeutralParse.Int(res[1]));
            foreach (var canvasScaler in transform.parent.GetComponentsInChildren<CanvasScaler>())
            {
                if (!canvasScaler.name.Contains("Cheat"))
                {
                    canvasScaler.referenceResolution = resolution;
                }
            }
        }
    }
}
