/*
 * Closes the generic set-binding-data button over World, which gives a non-generic component type.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class SetWorldBindingDataButton : SetBindingDataButton<World>
{
}
