/*
 * Closes the generic binding match visibility over World, which gives a non-generic component
 * type.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class WorldMatchVisibility : BindingMatchVisibility<World>
{
}
