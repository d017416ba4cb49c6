/*
 * Produces the logical XOR of the two bool inputs passed to GetData.
 */
namespace ZALVETIA.Essentials
{
    public class XorBinding : Binding2ToBinding<bool, bool, bool>
    {
        protected override bool GetData(bool a, bool b)
        {
            return a ^ b;
        }
    }
}
