/*
 * Gives DefaultValueRootBinding a concrete SkillConfig type without adding any members.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Skills
{
	public class SkillConfigDefaultValueRootBinding : DefaultValueRootBinding<SkillConfig>
	{
	}
}
