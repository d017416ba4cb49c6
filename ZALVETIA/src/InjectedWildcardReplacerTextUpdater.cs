/*
 * Fills the {0}, {1} and {2} placeholders in text passed to UpdateText with the Data of up to
 * three string bindings. The bindings are fetched as services by their inspector names during
 * AwakeEx. UpdateText stores the raw text and notes which placeholders it contains. WildcardText
 * then rebuilds the result from that stored text and writes it to uiText. Each rebuild
 * unsubscribes and resubscribes Binding_Changed, so any later change to a bound value redoes the
 * replacement.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

 /// <summary>
 /// Fills {0}, {1} and {2} in the incoming text from up to three string bindings named in the
 /// inspector.
 /// </summary>
 public class InjectedWildcardReplacerTextUpdater : AUITextUpdater
 {
     [SerializeField]
     string bindingName = "_",binding2Name = "_",binding3Name = "_";
     [Injected]
     IBinding<string> binding;
     [Injected]
     IBinding<string> binding2;
     [Injected]
     IBinding<string> binding3;
     protected override IEnumerable AwakeEx()
     {
         yield return base.AwakeEx();
         // A name left as "_" is never looked up; its binding stays null and its placeholder is
         // replaced with an empty string.
         if (bindingName != "_")
             yield return this.GetService(out binding, bindingName);
         if (binding2Name != "_")
             yield return this.GetService(out binding2, binding2Name);
         if (binding3Name != "_")
             yield return this.GetService(out binding3, binding3Name);
     }
     
     string originalText;
     bool replace1;
     bool replace2;
     bool replace3;

     protected void Register()
     {
         if (!binding.IsNull())
             binding.Changed += Binding_Changed;
         if (!binding2.IsNull())
             binding2.Changed += Binding_Changed;
         if (!binding3.IsNull())
             binding3.Changed += Binding_Changed;
         base.OnEnableEx();
     }
     protected void UnRegister()
     {
         base.OnDisableEx();
         Unsubscribe();
     }

     void Unsubscribe()
     {
         if (!binding.IsNull())
             binding.Changed -= Binding_Changed;
         if (!binding2.IsNull())
             binding2.Changed -= Binding_Changed;
         if (!binding3.IsNull())
             binding3.Changed -= Binding_Changed;
     }

     void Binding_Changed(IDependencyObject obj)
     {
         // Unity's overloaded == is true for a destroyed component, so a handler still attached
         // after destruction detaches itself instead of touching uiText.
         if (this == null)
         {
             Unsubscribe();
             return;
         }
         WildcardText();
     }

     protected override void UpdateText(string newText)
     {
         // The unreplaced text is kept so later binding changes can redo the replacement from
         // scratch.
         originalText = newText;
         // These flags let WildcardText read only the bindings whose placeholder appears; for
         // example, "HP {0}" sets only replace1.
         replace1 = originalText.Contains("{0}");
         replace2 = originalText.Contains("{1}");
         replace3 = originalText.Contains("{2}");
         WildcardText();
     }

     private void WildcardText()
     {
         // Unsubscribing first keeps each handler subscribed once after the resubscribe.
         UnRegister();
         Register();
         string result = originalText;
         if(replace1)
             result = result.Replace("{0}", binding.IsNull()? "": binding.Data);
         if (replace2)
             result = result.Replace("{1}", binding2.IsNull() ? "" : binding2.Data);
         if (replace3)
             result = result.Replace("{2}", binding3.IsNull() ? "" : binding3.Data);
         uiText.text = result;
     }
 }
