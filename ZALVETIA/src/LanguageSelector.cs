/*
 * Chooses and persists the game language on top of ConfigurableLocalizer. Once the localizer is
 * injected, Init selects a language at once and waits for player preferences. It then works out an
 * automatic language from a hook, the system language, the fallback and the first available
 * language. Finally it applies the first choice that works out of the command-line "lang"
 * parameter, the saved choice and the automatic language. The saved choice is a preference string
 * holding a LanguageId name, with None meaning automatic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.PlayerPreferences;
using UnityEngine;
using static CSDebug;

public class LanguageSelector : SingletonInitializationBehaviour<LanguageSelector>
{
    [SerializeField] private Localizer.LanguageId fallbackLanguage = Localizer.LanguageId.English;

    /// <summary>
    /// Optional hook to allow implementations to detect the current language.
    /// Should not throw exceptions!
    /// </summary>
    public static Func<Task<Localizer.LanguageId>> LanguageHook = null;
    /// <summary>
    /// Stored as the enum name, for example "German"; None means there is no explicit choice.
    /// </summary>
    private static readonly ZALVETIA.PlayerPreferences.String selectedLanguage = new ZALVETIA.PlayerPreferences.String("selectedLanguage", Localizer.LanguageId.None.ToString());

    public static Localizer.LanguageId SelectedLanguage
    {
      get
      {
        try
        {
          // Enum.Parse throws on a stored name that is no longer a LanguageId, and the preference
          // is then reset to None.
          return (Localizer.LanguageId)System.Enum.Parse(typeof(Localizer.LanguageId), selectedLanguage.Value);
        }
        catch (Exception)
        {
          selectedLanguage.Value = Localizer.LanguageId.None.ToString();
          return Localizer.LanguageId.None;
        }
      }
      set
      {
        if (value == AutoLanguageId)
        {
          // Choosing the automatic language saves None, so later changes to the automatic language
          // are followed rather than frozen.
          selectedLanguage.Value = Localizer.LanguageId.None.ToString();
        }
        else
        {
          selectedLanguage.Value = value.ToString();
        }

        // The setter may be called inside of the constructor from the initialize method of the SingletonInitializationBehaviour(SavedData.LanguageId), so the call 
        // might lead to infinite recursion => check if the instance exists first
        if (DoesSingletonInstanceExist(false))
        {
          // Forces the updating of the currently loaded localization texts
          LanguageSelector.instance.SetLanguage();
        }
      }
    }

    public static Localizer.LanguageId AutoLanguageId { get; private set; } = Localizer.LanguageId.None;

    public IEnumerable<Localizer.LanguageId> Languages => configurableLocalizer.AvailableLocalizations.Select(l=>l.LanguageId);

    [Injected]
    private ConfigurableLocalizer configurableLocalizer;

    protected override IEnumerable AwakeEx()
    {
        // Will wait for the needed injections
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(), this.GetService(out configurableLocalizer));

        Init();
    }

    /// <summary>
    /// async void: AwakeEx does not wait for this method, and exceptions after the first await do
    /// not reach the caller.
    /// </summary>
    private async void Init()
    {
	    // Prefer fallbackLanguage to the existing SelectedLanguage, as Selected language may be set be the environment
	    if (configurableLocalizer.LanguageAvailable(fallbackLanguage))
	    {
		    // Selecting right away gives the localizer a current language before preferences are
		    // ready; SetLanguage applies the saved choice later.
		    SelectLanguage(fallbackLanguage);
	    }
	    else
	    {
		    SelectLanguage(configurableLocalizer.GetFirstAvailable());
	    }
		
	    // Polls until the preference store is ready, because SelectedLanguage reads from it.
	    while (!APlayerPref<string>.Ready)
	    {
		    await Task.Yield();
	    }

	    await CacheAutoLanguageID();

	    SetLanguage();
    }

    private void SetLanguage()
    {
      string language = "";

      // The parameter is matched by language name, such as "german" or "chinese_simplified", not
      // by locale code.
      if (CommandLineHelper.GetParam("lang", ref language) 
          && !string.IsNullOrEmpty(language) 
          && Localizer.ParseLanguageIdByName(language, out var commandLangID))
      {
        if (configurableLocalizer.LanguageAvailable(commandLangID))
        {
          Log("Set language from command line: " + language);
          if (SelectLanguage(commandLangID))
           return;
        }
      }

      // try to use our saved language setting
      if (SelectedLanguage != Localizer.LanguageId.None && SelectLanguage(SelectedLanguage))
        return;

      // try to just set the language as the user configured it
      SelectLanguage(AutoLanguageId);
    }

    private async Task CacheAutoLanguageID()
    {
      if (LanguageHook != null)
      {
        var hookedLanguage = Localizer.LanguageId.None;
        // The hook runs on the thread pool. The lambda writes hookedLanguage, and it is read only
        // after the task has finished.
        var languageTask = Task.Run(async () => hookedLanguage = await LanguageHook());

        // The hook gets 2000 ms. After a timeout its result is ignored and the system language is
        // tried instead.
        if (await Task.WhenAny(languageTask, Task.Delay(2000)) == languageTask)
        {
          if (hookedLanguage != Localizer.LanguageId.None)
          {
            Log("Received LanguageID " + StringHelper.Quoted(hookedLanguage) + " from LanguageHook!");
            if (!configurableLocalizer.LanguageAvailable(hookedLanguage))
            {
              LogWarning("Received LanguageID " + StringHelper.Quoted(hookedLanguage) + " is not a valid LanguageId in this version!");
            }
            else
            {
              AutoLanguageId = hookedLanguage;
              return;
            }
          }
        }
        else
        {
          LogError("CacheAutoLanguageID timed out getting language from LanguageHook!");
        }
      }

      // SystemLanguage names such as "German" or "ChineseSimplified" match the lowercase name
      // lookup; other names fall through to the fallback.
      string systemLang = Application.systemLanguage.ToString();
      // Language enum for systemLanguage
      if (!string.IsNullOrEmpty(systemLang) && Localizer.ParseLanguageIdByName(systemLang, out var systemLangID))
      {
        if (configurableLocalizer.LanguageAvailable(systemLangID))
        {
          AutoLanguageId = systemLangID;
          return;
        }
      }

      if (configurableLocalizer.LanguageAvailable(fallbackLanguage))
      {
	      AutoLanguageId = fallbackLanguage;
	      return;
      }
	    
      var firstLanguage = configurableLocalizer.GetFirstAvailable();
      if (firstLanguage != default)
      {
	      AutoLanguageId = firstLanguage;
	      return;
      }

      // Reached only when the mask holds no language flag; English is then used even without an
      // implementation.
      LogWarning("AutoLanguage: All fallback mechanisms failed. using English!");
      AutoLanguageId = Localizer.LanguageId.English;
    }

    public bool SelectLanguage(Localizer.LanguageId languageId)
    {
      // Only languages in AvailableLocalizations are applied, and this does not save the choice to
      // SelectedLanguage.
      if (configurableLocalizer.LanguageAvailable(languageId))
      {
        configurableLocalizer.SetLanguage(languageId);
	      
        SetChanged();
        return true;
      }
      
      Log("Language implementation not found: " + languageId.ToString());
      return false;
    }
	
    [ZALVETIA.Essentials.CheatGui.CheatGuiCustomContent]
    ZALVETIA.Essentials.CheatGui.Cursor ChangeLanguage(ZALVETIA.Essentials.CheatGui.Cursor cursor, bool isRenderPass)
    {
      GUIStyle buttonStyle = new GUIStyle(CheatGui.buttonStyle)
      {
        alignment = TextAnchor.MiddleLeft
      };

      foreach (var langId in Languages)
      {
        if (GUI.Button(cursor.Allocate(CheatGui.buttonHeight), langId.ToString(), buttonStyle))
        {
          // Calls the localizer directly, skipping the availability check, SetChanged on the
          // selector and saving to SelectedLanguage.
          configurableLocalizer.SetLanguage(langId);
        }
      }

      return cursor;
    }
}
