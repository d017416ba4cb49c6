using System.Globalization;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Parses numbers written with a decimal point whatever the device's culture. Throws on text
    /// that is not a number.
    /// </summary>
    public static class CultureNeutralParse
    {
        public static float Float(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static int Int(this string s)
        {
            return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
