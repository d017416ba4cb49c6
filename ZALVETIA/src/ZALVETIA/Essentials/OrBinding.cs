/*
 * Produces the logical OR of the two bool inputs passed to GetData.
 */
namespace ZALVETIA.Essentials
{
    public class OrBinding : Binding2ToBinding<bool,bool,bool>
    {
        protected override bool GetData(bool a, bool b)
        {
            return a | b;
        }
    }
}
