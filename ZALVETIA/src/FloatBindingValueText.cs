/*
 * Shows the bound float formatted by toStringParams, substituted for each "{0}" in a non-blank
 * wildcardPattern; unbound, it yields the pattern minus "{0}", or "" without one.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using System;

 public class FloatBindingValueText : UIText<Binding<float>>
 {
     [SerializeField]
     string wildcardPattern = "";
     [SerializeField]
     string toStringParams = "";
     protected override string GetText()
     {
         if (!string.IsNullOrWhiteSpace(wildcardPattern))
         {
             return wildcardPattern.Replace("{0}", Source.IsBound ? Source.Data.ToString(toStringParams) : "");
         }
         else if (!Source.IsBound)
             return "";
         else return Source.Data.ToString(toStringParams);
     }
 }
