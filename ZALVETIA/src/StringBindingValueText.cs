/*
 * Shows a bound string either as is or, when localize is set, as the Localizer's text for it as a
 * key; with localize, awake also waits for the Localizer service.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

 public class StringBindingValueText : UIText<IBinding<string>>
 {
     [SerializeField,Tooltip("True: IBinding<string> contains loka key.\nFalse: IBinding<string> contains plain text")]
     bool localize;

     [SerializeField, Tooltip("Debug Only && localize == true: Automatically localize when text starts with \"LC_\" otherwise use plain text.")]
     bool debug_autoLocalize;



     protected override IEnumerable AwakeEx()
     {
         yield return base.AwakeEx();
         if (localize)
         {
             Localizer localizer;
             yield return this.GetService(out localizer, null);
         }
     }

     protected override string GetText()
     {
         // Unbound, null, empty or whitespace-only data all show as empty.
         if (!this.Source.IsBound || string.IsNullOrWhiteSpace(this.Source.Data))
             return "";
         string s = Source.Data;
         if (localize)
         {
             // In debug builds with debug_autoLocalize, strings lacking the LocalizableStringStart
             // prefix are shown unchanged, so plain text and keys can mix.
             if (Config_Essentials.DebugBuild && debug_autoLocalize && !s.StartsWithFast(Localizer.LocalizableStringStart))
                 return s;
             else
                 return Localizer.Text(s);
         }
         else return s;
     }
 }
