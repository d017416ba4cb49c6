/*
 * Cheat GUI commands that flip the visibility of UI objects. One flips every child of this
 * object's parent whose name lacks "Cheat", which keeps cheat UI visible. The other flips two HUD
 * objects found by hierarchy path.
 */
using ZALVETIA.Essentials.CheatGui;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CheatDeactivateGUI : MonoBehaviour
{
    private string skillIconPath = "0_Screens/SafeArea/[Diorama:Navigate]/[Overlays:]/[!Touch]/[SkillBound]/Skill_Hold_Button/SkillIcon";
    private string inventoryPath = "0_Screens/SafeArea/[NavigateHUD:True]";

    [CheatGuiInvokable]
    public void ToggleUI()
    {
        var parent = transform.parent;
        for (var i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            if (child != null && !child.name.Contains("Cheat"))
            {
                // Each child flips on its own, so a mixed set stays mixed, and two calls restore
                // the original state.
                child.gameObject.SetActive(!child.gameObject.activeSelf);
            }
        }
    }

    [CheatGuiInvokable]
    public void ToggleHUD()
    {
        var diorama = transform.parent;

        //disable skill icon
        var skillIcon = diorama.Find(skillIconPath);
        // Find returns null when the path does not resolve, and that object is then left
        // unchanged.
        if (skillIcon != null)
        {
            skillIcon.gameObject.SetActive(!skillIcon.gameObject.activeSelf);
        }

        //disable Inventory
        var inventory = diorama.Find(inventoryPath);
        if (inventory != null)
        {
            inventory.gameObject.SetActive(!inventory.gameObject.activeSelf);
        }

    }
}
