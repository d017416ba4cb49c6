/*
 * Closes the generic DependencyListBindingCountVisibility over Brick and adds no members of its
 * own.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
	public class BrickDependencyListBindingCountVisibility : DependencyListBindingCountVisibility<Brick>
	{

	}
}
