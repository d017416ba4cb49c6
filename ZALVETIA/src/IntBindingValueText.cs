/*
 * Shows the bound int, substituted for each "{0}" in a non-blank wildcardPattern: "Lv {0}" with 3
 * gives "Lv 3", and "Lv " when unbound.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using System;

 public class IntBindingValueText : UIText<Binding<int>>
 {
     [SerializeField]
     string wildcardPattern = "";
     protected override string GetText()
     {
         if (!string.IsNullOrWhiteSpace(wildcardPattern))
         {
             return wildcardPattern.Replace("{0}", Source.IsBound ? Source.Data.ToString() : "");
         }
         else if (!Source.IsBound)
             return "";
         else return Source.Data.ToString();
     }
 }
