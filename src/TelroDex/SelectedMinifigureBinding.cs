/*
 * A root binding type that holds a MinifigureAnimatorUpdater and adds nothing to its base.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class SelectedMinifigureBinding : RootBinding<MinifigureAnimatorUpdater>
    {
    }
}
