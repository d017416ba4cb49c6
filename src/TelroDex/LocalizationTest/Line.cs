/*
 * One parsed CSV row: field 0 is the key, and the later fields are the texts for each language
 * column.
 */
using System.Collections.Generic;

namespace TelroDex.LocalizationTest
{
    public class Line
    {
        public List<string> fields = new List<string>();
        public string LocalizationKey => fields[0];
    }
}
