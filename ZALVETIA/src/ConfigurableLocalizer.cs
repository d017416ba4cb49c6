/*
 * Builds the localizer's language set from inspector data. Each LanguageConfig that passes the
 * _availableLanguages mask is loaded from its tab-delimited file and registered. Each additional
 * text asset is then read as a table: column 0 holds a text id, and each later column adds texts
 * to a language that is already registered. Columns are matched to languages by a header row of
 * language names or, when there is no header, by LanguageId values in ascending order. One
 * CsvConfiguration instance is shared, so its delimiter and header flag are set again right before
 * each parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVETIA.Essentials;
using CsvHelper;
using CsvConfiguration = CsvHelper.Configuration.Configuration;
using UnityEngine;
using UnityEngine.Serialization;
using static CSDebug;

/// <summary>
/// Localizer that can be configured through the inspector
/// </summary>
public class ConfigurableLocalizer : Localizer
{
    /// <summary>
    /// Available languages per game. HAS to be in sync with the Localizer LanguageId enum
    /// </summary>
    [SerializeField] private LanguageConfig[] localisations;
		
    /// <summary>
    /// Extra tables only add texts to languages already loaded from localisations; a column whose
    /// language has no implementation is skipped.
    /// </summary>
    [SerializeField] private List<LocalizerTextAsset> additionalLocalizerTextFiles = new List<LocalizerTextAsset>();

    [SerializeField] private bool showUnsupportedInEditor = true;
    /// <summary>
    /// All bits are set by default, so every LanguageId passes the mask until flags are cleared in
    /// the inspector.
    /// </summary>
    [SerializeField] private LanguageId _availableLanguages = (LanguageId) ~0;

    private LanguageConfig[] _availableLocalizations;

    /// <summary>
    /// Shared by every column file; LoadColumnLocalization and ReadLines overwrite the tab
    /// delimiter and the header flag for each file.
    /// </summary>
    private readonly CsvConfiguration config = new CsvConfiguration
    {
      Delimiter = "\t",
      HasHeaderRecord = false
    };

    // Check if a specific language is available
    public bool LanguageAvailable(LanguageId language)
    {
	    // Checks AvailableLocalizations, so in the editor with showUnsupportedInEditor set,
	    // languages outside the mask also count as available.
	    return AvailableLocalizations.Any(x => x.LanguageId == language);
    }

    // Returns the first available language. None if no language is available.
    public LanguageId GetFirstAvailable()
    {
	    // Enum.GetValues sorts by value, so with the default mask this returns ChineseSimplified
	    // (1 << 0). Only the mask is consulted, not the configs, and None is excluded. If no flag
	    // is set, FirstOrDefault yields None.
	    return ((LanguageId[]) Enum.GetValues(typeof(LanguageId)))
		    .FirstOrDefault(x=>x != default && _availableLanguages.HasFlag(x));
    }
    
    /// <summary>
    /// Resulting available localizations with restrictions from _availableLanguages resolved.
    /// </summary>
    public LanguageConfig[] AvailableLocalizations
    {
      get
      {
        if (Application.isEditor && showUnsupportedInEditor)
        {
          return localisations;
        }

        if (_availableLocalizations == null)
        {
          // Computed once and cached. A config whose LanguageId is None always passes, because
          // HasFlag of zero is true for any mask.
          _availableLocalizations = localisations.Where(x => x.IsAvailable(_availableLanguages)).ToArray();
        }

        return _availableLocalizations;
      }
    }

    protected override IEnumerable AwakeEx()
    {
      yield return InitializationBehaviour.WaitAll(base.AwakeEx());

      LoadAvailableLanguages();
      // Only fills a gap: a language that is already current is kept.
      if (CurrentLanguage == default && GetLanguageImplementation(LanguageId.English) != null)
      {
        // Default to English
        SetLanguage(LanguageId.English);
      }
    }

    private void LoadAvailableLanguages()
    {
      if (localisations.Length == 0)
      {
        Debug.LogError("No languages implemented");
        return;
      }

      foreach (LanguageConfig c in AvailableLocalizations)
      {
        AddLanguageImplementation(c.LoadLanguage(this));
      }

      LoadColumnLocalizations();
    }

    private void LoadColumnLocalizations()
    {
      // One array is passed by ref from file to file. A file with the same column count reuses it,
      // any other count replaces it, and every slot is reset before the columns are mapped.
      LanguageImplementation[] languageImplementations = null;
      foreach (var locaFile in additionalLocalizerTextFiles)
      {
        LoadColumnLocalization(ref languageImplementations, locaFile);
      }
    }

    private void LoadColumnLocalization(ref LanguageImplementation[] languageImplementations,
      LocalizerTextAsset locaFile)
    {
      var text = locaFile.TextFile.text;

      config.Delimiter = locaFile.Delimeter;

      // The header row is read as a plain record here, so its cells show up in Context.Record.
      // ReadLines later sets HasHeaderRecord again, so the same row is skipped as data.
      if (locaFile.HasHeader)
      {
        config.HasHeaderRecord = false;
        using (var reader = new StringReader(text))
        using (var csvReader = new CsvReader(reader, config))
        {
          try
          {
            languageImplementations = PrepareLanguagesWithHeader(languageImplementations, csvReader);
          }
          catch (Exception e)
          {
            // A failure while reading the header logs the error and skips this whole file; the
            // remaining files still load.
            LogError(e.ToString(), this);
            return;
          }
        }
      }
      else
      {
        PrepareLanguagesInOrder(ref languageImplementations);
      }

      ReadLines(languageImplementations, locaFile, text);
    }

    private LanguageImplementation[] PrepareLanguagesWithHeader(LanguageImplementation[] languageImplementations,
      CsvReader csvReader)
    {
      if (csvReader.Read())
      {
        // The first cell is the id column, so a header "id,English,German" gives two slots: 0 for
        // English and 1 for German.
        int columnCount = csvReader.Context.Record.Length - 1;
        if (languageImplementations == null || languageImplementations.Length != columnCount)
        {
          languageImplementations = new LanguageImplementation[columnCount];
        }
        else
        {
          for (int i = 0; i < columnCount; i++)
          {
            languageImplementations[i] = null;
          }
        }

        for (int i = 0; i < columnCount; i++)
        {
          languageImplementations[i] = null;
          string header;
          // Header cell i + 1 belongs to slot i. A name that cannot be read or is unknown leaves
          // the slot null, and that column is then ignored in every row.
          if (!csvReader.TryGetField<string>(i + 1, out header))
          {
            LogError("Error reading column", this);
            continue;
          }

          if (!ParseLanguageIdByName(header, out LanguageId langId))
          {
            LogError("Error parsing languageId for name " + StringHelper.Quoted(header), this);
            continue;
          }

          // A known name whose language was never loaded, for example because the mask excludes
          // it, also leaves the slot null.
          var impl = GetLanguageImplementation(langId);
          if (impl != null)
          {
            languageImplementations[i] = impl;
          }
        }
      }

      return languageImplementations;
    }

    private void PrepareLanguagesInOrder(ref LanguageImplementation[] languageImplementations)
    {
      // Without a header, columns follow the sorted values: None, ChineseSimplified,
      // ChineseTraditional, … Ukrainian, Polish (1 << 15), Danish. Column i + 1 of a row goes to
      // all[i].
      var all = (LanguageId[]) Enum.GetValues(typeof(LanguageId));
      int langCount = all.Length;
      if (languageImplementations == null || languageImplementations.Length != langCount)
      {
        languageImplementations = new LanguageImplementation[langCount];
      }
      else
      {
        for (int i = 0; i < langCount; i++)
        {
          languageImplementations[i] = null;
        }
      }

      for (int i = 0; i < langCount; i++)
      {
        var impl = GetLanguageImplementation(all[i]);
        languageImplementations[i] = impl;
      }
    }

    private void ReadLines(LanguageImplementation[] languageImplementations, LocalizerTextAsset locaFile, string text)
    {
      config.Delimiter = locaFile.Delimeter;
      // With a header, HasHeaderRecord makes the reader skip the row of language names, so it is
      // not stored as a text.
      config.HasHeaderRecord = locaFile.HasHeader;

      text.ReadCSV(reader => ReadLine(reader, languageImplementations), null, config);
    }

    private static void ReadLine(CsvReader reader, LanguageImplementation[] languageImplementations)
    {
      string textId = reader.GetField(0);
      for (int i = 0; i < languageImplementations.Length; i++)
      {
        LanguageImplementation langImpl = languageImplementations[i];
        if (langImpl == null)
        {
          continue;
        }

        // Reading stops at the first missing cell, so a short row fills only the leading
        // languages.
        if (!reader.TryGetField<string>(i + 1, out string value))
        {
          break;
        }

        // If the id already exists in that language, it is logged as a duplicate and the earlier
        // text is kept.
        langImpl.AddText(textId, value);
      }
    }

    [Serializable]
    public class LocalizerTextAsset
    {
      [SerializeField] private TextAsset _textFile;

      public TextAsset TextFile => _textFile;

      [SerializeField] private string _delimeter = ",";
      public string Delimeter => _delimeter;

      [SerializeField] private bool _hasHeader = true;
      public bool HasHeader => _hasHeader;
    }

    [Serializable]
    public class LanguageConfig
    {
      [SerializeField] private LanguageId languageId = default;
      [SerializeField] private string _languageShort = default;
      [SerializeField, FormerlySerializedAs("localizedLanguageName")] private string _localizedLanguageName = default;
      [SerializeField, FormerlySerializedAs("textFile")] private TextAsset _textFile = default;
      [SerializeField] private Sprite _flag = default;

      public LanguageId LanguageId => languageId;

      public string LanguageShort => _languageShort;

      public string LocalizedLanguageName => _localizedLanguageName;

      public TextAsset TextFile => _textFile;

      public Sprite Flag => _flag;

      public bool IsAvailable(LanguageId languageFlags)
      {
        return languageFlags.HasFlag(LanguageId);
      }

      public LanguageImplementation LoadLanguage(Localizer localizer)
      {
        LanguageImplementation li = new LanguageImplementation(localizer, LanguageId, LanguageShort);

        if (TextFile != null)
        {
          // Without a text file, the language is registered empty and can still receive texts from
          // the column files.
          li.LoadTextsFromTabDelimitedTable(TextFile.text);
        }

        return li;
      }
    }
}
