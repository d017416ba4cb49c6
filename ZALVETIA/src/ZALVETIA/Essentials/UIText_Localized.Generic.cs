/*
 * Narrows the two-type UIText base so that its second type argument is Localizer.
 */
namespace ZALVETIA.Essentials
{
    public abstract class UIText_Localized<T> : UIText<T, Localizer>
    {

    }
}
