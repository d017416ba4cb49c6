/*
 * Lights one keyboard key in a fixed color, after mapping a Unity KeyCode to its Razer key index.
 * The effect stays active until Stop is called, unless the key has no Razer mapping.
 */
using System.Collections.Generic;
using ChromaSDK;
using UnityEngine;
using RZKEY = ChromaSDK.Keyboard.RZKEY;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
   internal class RazerChromaKeyEffect : IRazerChromaEffect
   {
      public KeyCode            Key   { get; private set; }
      public RZKEY              RZKey { get; private set; } = RZKEY.RZKEY_INVALID;
      public bool               Active { get; private set; }
      public Color32            Color { get; private set; }

      public void Init(KeyCode key, Color32 color)
      {
         this.Key = key;
         this.RZKey = (RZKEY)ChromaAnimationAPI.GetKeyboardRazerKey(key);
         this.Color = color;
         // Keys with no Razer mapping leave the effect inactive, so its owner recycles it.
         this.Active = this.RZKey != RZKEY.RZKEY_INVALID;
      }

      public void Stop()
      {
         this.Active = false;
      }

      public void Update(double deltaTime, Dictionary<RZDEVICE, int[]> outputColorBuffers)
      {
         if (this.Active == false)
            return;

         // Writes straight into the shared keyboard buffer at the key's index on every tick.
         RazerChromaUtils.SetKeyColorRGB(outputColorBuffers[RZDEVICE.Keyboard], (int)RZKey, this.Color);
      }
   }
}
