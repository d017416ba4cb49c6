/*
 * Base singleton that keeps LanguageImplementation objects by LanguageId, tracks the current one
 * and resolves text ids through it. The static Text entry point returns an empty string when no
 * instance exists. Static tables map language names, locale keys and LanguageId values to one
 * another for parsing command-line values and locales. Subclasses register implementations through
 * AddLanguageImplementation and may override SetLanguage, GetLanguageImplementation and
 * _LocalizeText.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Localizer : ZALVETIA.Essentials.SingletonInitializationBehaviour<Localizer>
{
  public LanguageImplementation CurrentLanguageImplementation { get; private set; }
  public LanguageId CurrentLanguage { get; private set; }

  #region Match SavedData.LanguageId

  /// <summary>
  /// WARNING: Do not change this enum without updating all pipelines!!!
  /// This enum needs to be in sync!
  /// TryParseAnyLanguageCode and equivalent in web localisation website need to be updated.
  /// The ordering must match the one in the localization spreadsheet!
  /// </summary>
  [System.Flags]
  public enum LanguageId
  {
    /// <summary>
    /// Flag values let a set of languages fit in one mask. The bits do not follow declaration order
    /// (Polish is 1 &lt;&lt; 15), so anything sorted by value follows the bits.
    /// </summary>
    None = 0,

    ChineseSimplified = 1 << 0,
    ChineseTraditional = 1 << 1,
    Czech = 1 << 2,
    Dutch = 1 << 3,
    English = 1 << 4,
    French = 1 << 5,
    German = 1 << 6,
    Italian = 1 << 7,
    Japanese = 1 << 8,
    Korean = 1 << 9,
    Polish = 1 << 15,
    Portuguese = 1 << 10,
    Russian = 1 << 11,
    Spanish = 1 << 12,
    Turkish = 1 << 13,
    Ukrainian = 1 << 14,
    Danish = 1 << 16,
  }

  public const string LocalizableStringStart = "LC_";

  /// <summary>
  /// Keys are lowercase and matched after ToLowerInvariant; several spellings map to
  /// ChineseSimplified.
  /// </summary>
  private static readonly Dictionary<string, LanguageId> languageLookup = new Dictionary<string, LanguageId>
  {
    {"chinese", LanguageId.ChineseSimplified},
    {"chinesesimplified", LanguageId.ChineseSimplified},
    {"chinese_simplified", LanguageId.ChineseSimplified},
    {"chinese_traditional", LanguageId.ChineseTraditional},
    {"chinesetraditional", LanguageId.ChineseTraditional},
    {"czech", LanguageId.Czech},
    {"dutch", LanguageId.Dutch},
    {"english", LanguageId.English},
    {"french", LanguageId.French},
    {"german", LanguageId.German},
    {"italian", LanguageId.Italian},
    {"japanese", LanguageId.Japanese},
    {"korean", LanguageId.Korean},
    {"polish", LanguageId.Polish},
    {"portuguese", LanguageId.Portuguese},
    {"russian", LanguageId.Russian},
    {"spanish", LanguageId.Spanish},
    {"turkish", LanguageId.Turkish},
    {"ukrainian", LanguageId.Ukrainian},
    {"danish", LanguageId.Danish},
  };

  /// <summary>
  /// Keys as ParseLanguageIdByLocale builds them: a lowercase two-letter language, optionally
  /// followed by "_" and a dialect.
  /// </summary>
  private static readonly Dictionary<string, LanguageId> languageKeyLookup = new Dictionary<string, LanguageId>
  {
    {"zh", LanguageId.ChineseSimplified},
    {"zh_hant", LanguageId.ChineseTraditional},
    {"zh_tw", LanguageId.ChineseTraditional},
    {"cs", LanguageId.Czech},
    {"nl", LanguageId.Dutch},
    {"en", LanguageId.English},
    {"fr", LanguageId.French},
    {"de", LanguageId.German},
    {"it", LanguageId.Italian},
    {"ja", LanguageId.Japanese},
    {"ko", LanguageId.Korean},
    {"pl", LanguageId.Polish},
    {"pt", LanguageId.Portuguese},
    {"ru", LanguageId.Russian},
    {"es", LanguageId.Spanish},
    {"tr", LanguageId.Turkish},
    {"uk", LanguageId.Ukrainian},
    {"da", LanguageId.Danish},
  };

  /// <summary>
  /// The reverse direction: one code per language, with a region only for Chinese and English.
  /// </summary>
  private static readonly Dictionary<LanguageId, string> languageCodeLookup = new Dictionary<LanguageId, string>
  {
    {LanguageId.ChineseSimplified, "zh-CN"},
    {LanguageId.ChineseTraditional, "zh-TW"},
    {LanguageId.Czech, "cs"},
    {LanguageId.Dutch, "nl"},
    {LanguageId.English, "en-US"},
    {LanguageId.French, "fr"},
    {LanguageId.German, "de"},
    {LanguageId.Italian, "it"},
    {LanguageId.Japanese, "ja"},
    {LanguageId.Korean, "ko"},
    {LanguageId.Polish, "pl"},
    {LanguageId.Portuguese, "pt"},
    {LanguageId.Russian, "ru"},
    {LanguageId.Spanish, "es"},
    {LanguageId.Turkish, "tr"},
    {LanguageId.Ukrainian, "uk"},
    {LanguageId.Danish, "da"},
  };

  public const string errorPrefix = "ERR";

  public static bool ParseLanguageIdByName(string languageString, out LanguageId languageId)
  {
    // Case-insensitive. A null argument throws from ToLowerInvariant, which is why callers check
    // for empty first.
    return languageLookup.TryGetValue(languageString.ToLowerInvariant(), out languageId);
  }

  public static string GetLanguageWithoutDialect(string lang)
  {
    // Keeps the first two characters, so "zh-TW" gives "zh".
    return lang.Length > 2
      ? lang.Substring(0, 2)
      : lang;
  }

  public static string GetDialect(string lang)
  {
    // Skips the two-letter code and its separator, so "zh-TW" gives "TW" and "pt" gives "".
    return lang.Length > 3
      ? lang.Substring(3)
      : "";
  }

  public static bool GetLanguageCode(LanguageId languageId, out string languageCode)
  {
    return languageCodeLookup.TryGetValue(languageId, out languageCode);
  }

  public static bool ParseLanguageIdByLocale(string locale, out LanguageId languageId)
  {
    var langOnly = GetLanguageWithoutDialect(locale).ToLowerInvariant();
    var dialect = GetDialect(locale).ToLowerInvariant();
    if (!string.IsNullOrWhiteSpace(dialect))
    {
      // "zh-TW" is tried as "zh_tw" and gives ChineseTraditional. "pt-BR" finds no "pt_br", logs a
      // warning and falls back to "pt".
      if (languageKeyLookup.TryGetValue(langOnly + "_" + dialect, out languageId))
      {
        return true;
      }

      Debug.LogWarning($"[Localizer] Dialect code {dialect} not fount for language with code {langOnly}. Trying language without dialect");
    }

    if (languageKeyLookup.TryGetValue(langOnly, out languageId))
    {
      return true;
    }

    return false;
  }

  #endregion

  private Dictionary<LanguageId, LanguageImplementation> _languages = new Dictionary<LanguageId, LanguageImplementation>();
	
  public virtual bool SetLanguage(LanguageId languageID)
  {
    // Assigned before the null check, so an unknown id leaves no current implementation while
    // CurrentLanguage keeps its previous value. Texts then resolve to the "no language set"
    // message.
    CurrentLanguageImplementation = GetLanguageImplementation(languageID);

    if (CurrentLanguageImplementation == null)
    {
      Debug.LogError("Language with ID '" + languageID.ToString() + "' does not exist");
      return false;
    }

    CurrentLanguage = languageID;
    SetChanged();
    return true;
  }

  public virtual LanguageImplementation GetLanguageImplementation(LanguageId languageID)
  {
    if (!_languages.TryGetValue(languageID, out var impl))
    {
      return null;
    }

    return impl;
  }

  public void AddLanguageImplementation(LanguageImplementation language)
  {
    try
    {
      // Dictionary.Add throws on a repeated LanguageId; the first registration is kept and the
      // error is logged.
      _languages.Add(language.LanguageID, language);
    }
    catch (System.ArgumentException)
    {
      Debug.LogError("Language with ID '" + language.LanguageID.ToString() + "' exists already");
    }
  }

  public static string Text(string textID)
  {
    if (DoesSingletonInstanceExist(false))
    {
      return instance._LocalizeText(textID);
    }

    // Without an instance the result is an empty string rather than an error marker.
    return "";
  }
	
  public string GetText(string textID)
  {
    return _LocalizeText(textID);
  }
	
	public string prefix_Desktop = "LC_DESKTOP_";
	public string prefix_noStore = "LC_NOSTORE_";
	public string identifierPrefix = "LC_";

	protected virtual string _LocalizeText(string textID)
  {
    string txt;
    if (CurrentLanguageImplementation != null)
    {
      txt = CurrentLanguageImplementation.GetText(textID);
    }
    else
    {
      Debug.LogWarning("No localizer language set");
      txt = "ERR: No language set";
    }

    return txt;
  }

  public bool IsIdentifier(string text)
  {
    // StartsWith(string) here is case-sensitive and culture-aware, unlike the ordinal,
    // case-insensitive prefix check in LanguageImplementation.GetText.
    return text.StartsWith(identifierPrefix);
  }
  
  protected Localizer() : base() {}
}
