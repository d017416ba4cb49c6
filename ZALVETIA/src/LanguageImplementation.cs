/*
 * Holds one language's texts in a dictionary keyed by trimmed, lowercased id. The dictionary is
 * filled from a tab-delimited table or through AddText by the column loader. GetText reads it,
 * prefers a no-store variant of the id when one exists, and returns an error marker for unknown
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class LanguageImplementation
{
  private readonly Localizer localizer;
  public Localizer.LanguageId LanguageID { get; }

  public Dictionary<string, string> TextDictionary { get; } = new Dictionary<string, string>();

  public CultureInfo Culture { get; }

  public LanguageImplementation(Localizer localizer, Localizer.LanguageId languageID, string culture)
  {
    this.localizer = localizer;
    LanguageID = languageID;
    Culture = CultureInfo.CreateSpecificCulture(culture);
  }

  public void AddText(string textID, string text)
  {
    if (string.IsNullOrWhiteSpace(textID))
    {
      return;
    }

    try
    {
      var trimmedTextId = textID.Trim();
      // Keys are lowercased here and in GetText, so lookups ignore case. Dictionary.Add throws on
      // a repeated key, which keeps the first text.
      TextDictionary.Add(trimmedTextId.ToLowerInvariant(), text);
      if (textID.Length != trimmedTextId.Length)
      {
        UnityEngine.Debug.LogWarning($"TextID with spaces in language {LanguageID}: '{textID}'");
      }
    }
    catch (ArgumentException)
    {
      UnityEngine.Debug.LogError($"Duplicate entry in language {LanguageID} with textID '{textID}'");
    }
  }

  public string GetText(string textID)
  {
    if (string.IsNullOrEmpty(textID))
    {
      UnityEngine.Debug.LogError("Unknown textID: '" + textID + "'");
      // Null or empty ids return an empty string rather than the ERR: marker.
      return "";
    }

    // Replaces identifierPrefix, when the id starts with it, with the no-store prefix. For
    // example, "LC_MENU" becomes "LC_NOSTORE_MENU", and that variant wins when it exists.
    string sanitizedTextID = textID.StartsWith(localizer.identifierPrefix, StringComparison.OrdinalIgnoreCase)
      ? localizer.prefix_noStore + textID.Substring(localizer.identifierPrefix.Length)
      : null;

    string text;
    if (sanitizedTextID != null && TextDictionary.TryGetValue(sanitizedTextID.ToLowerInvariant(), out text))
    {
      return text;
    }

    if (!TextDictionary.TryGetValue(textID.ToLowerInvariant(), out text))
    {
      // An unknown id comes back as "ERR:" plus the id, for example "ERR:LC_MENU", so the gap is
      // visible on screen.
      text = "ERR:" + textID;
      UnityEngine.Debug.LogError("Unknown textID: '" + textID + "'");
    }

    return text;
  }

  public void ClearTexts()
  {
    TextDictionary.Clear();
  }

  internal void LoadTextsFromTabDelimitedTable(string text)
  {
    TabDelimitedTableReader tr = new TabDelimitedTableReader(text);

    for (int i = 0; i < tr.RowCount; i++)
    {
      string[] row = tr.GetRow(i);
      // Rows with fewer than two cells, such as an empty trailing row, are skipped; cells after
      // the second are ignored.
      if (row.Length >= 2)
      {
        AddText(row[0], row[1]);
      }
    }
  }
}
