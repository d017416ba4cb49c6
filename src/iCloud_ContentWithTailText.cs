/*
 * Builds one file choice's label from the pattern: {0} becomes the timestamp in local time
 * formatted with ja-JP culture, {1} becomes localized text when the second binding reports newer,
 * and {2} becomes the content length. It shows N/A when nothing is bound or there is no tail.
 */
using System;
using System.Globalization;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;
using ZALVETIA.FileSystem;

public class iCloud_ContentWithTailText : UIText<IBinding<ContentWithTail>, IBinding<bool>>
{
    [SerializeField]
    [Tooltip("{0}: Timestamp, {1}: <OLDER/NEWER>")]
    [TextArea(2, 3)]
    private string pattern = "Use <Cloud/Local> File\n{0}, {1}\n({2} bytes)";

    [SerializeField]
    private string newerLokaKey = "LC_CloudDialog_Newer";

    protected override string GetText()
    {
        return (Source != null && Source.IsBound && Source.Data.tail != null)
            ? pattern.Replace("{0}", Source.Data.tail.timestamp.ToLocalTime().ToString(new CultureInfo("ja-JP"))).Replace("{1}", Source2.Data ? Localizer.Text(newerLokaKey) : "").Replace("{2}", Source.Data.content.Length.ToString())
            : "N/A";
    }
}
