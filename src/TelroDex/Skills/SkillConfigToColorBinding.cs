/*
 * Exposes the Color of the source binding's SkillConfig, falling back to black while the source is
 * unbound.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Skills
{
    public class SkillConfigToColorBinding : BindingToBinding<SkillConfig, Color>
    {
        protected override Color GetData()
        {
            if (!Source.IsBound)
            {
                return Color.black;
            }
            return Source.Data.Color;
        }
    }
}
