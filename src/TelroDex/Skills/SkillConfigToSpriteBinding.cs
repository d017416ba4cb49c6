/*
 * Exposes the UI sprite of the source binding's SkillConfig, or null while unbound.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Skills
{
	public class SkillConfigToSpriteBinding : BindingToBinding<SkillConfig, Sprite>
	{
		protected override Sprite GetData()
		{
			if (!Source.IsBound)
			{
				return null;
			}
			return Source.Data.UISprite;
		}
	}
}
