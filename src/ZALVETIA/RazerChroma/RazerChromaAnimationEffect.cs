/*
 * Plays one named Chroma animation on the six device types at once, advancing each device's frame
 * index by the elapsed time and merging its current frame into a shared per-device output buffer.
 * A layer calls Init, then Update on each tick. On the first Update after Init each device is
 * prepared with the animation name. Update then steps every device on its own: unended devices
 * contribute their frame through a threshold merge, and ended devices are skipped. Once every
 * device has ended, Active turns false, which tells the owning layer to drop the effect.
 */
using System.Collections.Generic;
using System.Linq;
using ChromaSDK;
using ZALVETIA.Essentials;
using UnityEngine;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
   public class RazerChromaAnimationEffect : IRazerChromaEffect
   {
      public string              Name   { get; private set; }
      public bool                Active { get; private set; }
      public bool                Loop   { get; private set; }
      public bool                Blend  { get; private set; }
      public int                 RGBThreshold   { get; private set; } = 1;

      /// <summary>
      /// Reset by Init so that a pooled instance re-prepares its devices for the new animation name
      /// on its next Update.
      /// </summary>
      private bool devicesInitialized = false;
      /// <summary>
      /// One playback state per device type, each with its own frame index, timer and color buffer,
      /// so devices with different frame counts or timings play independently.
      /// </summary>
      RazerChromaEffectDevice[] devices = new RazerChromaEffectDevice[] {
         new RazerChromaEffectDevice(RZDEVICE.ChromaLink),
         new RazerChromaEffectDevice(RZDEVICE.Headset),
         new RazerChromaEffectDevice(RZDEVICE.Keyboard),
         new RazerChromaEffectDevice(RZDEVICE.Keypad),
         new RazerChromaEffectDevice(RZDEVICE.Mouse),
         new RazerChromaEffectDevice(RZDEVICE.Mousepad)
      };

      public void Init(string chromaBaseName, bool loop, bool blend, int threshold)
      {
         Name                      = chromaBaseName;
         this.Loop                  = loop;
         this.Blend                 = blend;
         this.Active                = true;
         this.RGBThreshold          = threshold;
         this.devicesInitialized    = false;
      }

      public void Stop()
      {
         this.Active = false;
      }

      public void Update(double deltaTime, Dictionary<RZDEVICE, int[]> outputColorBuffers)
      {
         if(!this.Active)
            return;

         // Device setup is deferred to the first Update rather than done in Init, so it runs on
         // the thread that calls Update.
         if(!this.devicesInitialized)
         {
            this.devices.ForEach(x=>x.Init(Name));
            this.devicesInitialized = true;
         }

         for(int i = 0; i < this.devices.Length; ++i)
         {
            var device = this.devices[i];
            if(device.Ended)
               continue;

            if(!device.Started)
            {
               device.Started = true;
               // The first tick only loads frame 0's colors and duration. A negative result from
               // GetFrame ends this device without affecting the others.
               if(ChromaAnimationAPI.GetFrame(device.Id, device.CurrentFrameIdx, out float time, device.ColorBuffer, device.ColorBuffer.Length) < 0)
               {
                  device.Ended = true;
                  continue;
               }
               device.RemainingTimeInCurrentFrame = time;
            }
            else
            {
               // Time is carried across frames. Example: 0.01 left minus a delta of 0.05 gives
               // -0.04. The loop below then adds the next frame's duration, say 0.1, to reach
               // 0.06, so overshoot shortens the next frame instead of being lost.
               device.RemainingTimeInCurrentFrame -= deltaTime;

               if(device.RemainingTimeInCurrentFrame <= 0)
               {
                  int currFrameIdx = device.CurrentFrameIdx;
                  // Skips as many frames as the delta overran, repeating while the accumulated
                  // remaining time is still negative.
                  do
                  {
                     device.CurrentFrameIdx++;
                     if(device.CurrentFrameIdx >= device.FrameCnt)
                     {
                        if (this.Loop)
                        {
                           device.CurrentFrameIdx = 0;
                        }
                        else if (currFrameIdx < device.FrameCnt - 1)
                        {
                           device.CurrentFrameIdx = device.FrameCnt - 1;
                           device.RemainingTimeInCurrentFrame = 0;
                        }
                        else
                        {
                           device.Ended = true;
                           break;
                        }
                     }
                     if(ChromaAnimationAPI.GetFrame(device.Id, device.CurrentFrameIdx, out float time, device.ColorBuffer, device.ColorBuffer.Length) < 0)
                     {
                        device.Ended = true;
                        break;
                     }
                     else
                     {
                        device.RemainingTimeInCurrentFrame += time;
                     }
                  }
                  while (device.RemainingTimeInCurrentFrame < 0);
                  if(device.Ended)
                     continue;
               }
               else
               {
                  // Even when no frame boundary is crossed, the current frame is re-read into
                  // ColorBuffer on every tick.
                  if(ChromaAnimationAPI.GetFrame(device.Id, device.CurrentFrameIdx, out float time, device.ColorBuffer, device.ColorBuffer.Length) < 0)
                  {
                     device.Ended = true;
                     continue;
                  }
               }
            }

            // outputColorBuffers must contain every device type in the array, or the indexer
            // throws.
            RazerChromaUtils.ApplyColorWithThreshold(device.ColorBuffer, outputColorBuffers[device.Device], RGBThreshold);
         }

      // The effect stays active while at least one device is still playing.
      this.Active = !devices.All(x=>x.Ended);
      }
   }
}
