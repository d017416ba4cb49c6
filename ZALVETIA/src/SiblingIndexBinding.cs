/*
 * Binds this transform's position among its parent's children, as an int.
 */
using ZALVETIA.Essentials;
using UnityEngine;
 
 public class SiblingIndexBinding : Binding<int>
 {
     protected override int GetData() {return transform.GetSiblingIndex(); }

 }
