/*
 * Singleton component that owns the Chroma output. It allocates one color buffer per device type,
 * and a background thread rebuilds and sends those buffers about every 16 ms. Startup waits for
 * the injected RazerChromaManager to finish initializing, then maps the serialized layers by name.
 * The public methods route play, stop and key-color requests to the named layer, whose lock keeps
 * these calls apart from the thread's Update. Disabling clears all layers and blocks until the
 * thread exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using ZALVETIA.Essentials;
using ChromaSDK;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
    public class RazerChromaEffectsManager : SingletonInitializationBehaviour<RazerChromaEffectsManager>
    {
        [Injected]
        private RazerChromaManager razerChromaManager;

        /// <summary>
        /// List order is composition order: later layers update after earlier ones and can
        /// overwrite their colors.
        /// </summary>
        [SerializeField] List<RazerChromaEffectsLayer> layers = new List<RazerChromaEffectsLayer>();

        Dictionary<RZDEVICE, int[]>                  colorBuffers = null;
        Dictionary<string, RazerChromaEffectsLayer>  layersLookup = null;
        Thread                                       thread = null;
        CancellationTokenSource                      cts = null;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out this.razerChromaManager));
            while (this.razerChromaManager.InitializationPending)
               yield return null;
            // ToDictionary throws if two layers share a LayerName.
            this.layersLookup = this.layers.ToDictionary(x=>x.LayerName);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // If Chroma is not available, the component turns itself off and pending effects are
            // recycled, so no buffers or thread are created.
            if (this.razerChromaManager.State != SystemState.Available)
            {
                enabled = false;
                this.layers.ForEach(x=>x.ClearAll());
                return;
            }

            this.colorBuffers = new Dictionary<RZDEVICE, int[]>()
            {
                { RZDEVICE.ChromaLink,     new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.ChromaLink)]     },
                { RZDEVICE.Headset,        new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.Headset)]        },
                { RZDEVICE.Keyboard,       new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.Keyboard)]       },
                { RZDEVICE.Keypad,         new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.Keypad)]         },
                { RZDEVICE.Mouse,          new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.Mouse)]          },
                { RZDEVICE.Mousepad,       new int[RazerChromaUtils.GetColorArraySize(RZDEVICE.Mousepad)]       },
            };

            this.cts = new CancellationTokenSource();
            var ths = new ParameterizedThreadStart(GameLoop);
            this.thread = new Thread(ths);
            // The token is passed as the thread argument. GameLoop checks it once per iteration.
            thread.Start(this.cts.Token);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            // Layers are cleared before cancelling, so effects are returned to their pools right
            // away. The thread may still run one more empty update.
            this.layers.ForEach(x=>x.ClearAll());

            this.cts?.Cancel();
            this.cts = null;

            if (this.thread != null)
            {
                // Join blocks the caller until the loop sees cancellation, which takes up to one
                // sleep interval plus one update.
                this.thread.Join();
                this.thread = null;
            }
        }

        public void PlayChroma(string layerName, string chromaName, bool loop)
        {
            // Starting effects is refused until Chroma is initialized and available. The stop and
            // clear methods skip this check so they can still remove effects.
            if(razerChromaManager.State == SystemState.NotInitialized || razerChromaManager.State == SystemState.Unavailable)
                return;
            if(!Application.isPlaying)
                return;
            if (!this.layersLookup.TryGetValue(layerName, out var layer))
            {
                CSDebug.LogError("Layer " + StringHelper.Quoted(layerName) + " is not defined!");
                return;
            }
            layer.PlayChroma(chromaName, loop);
        }

        public void StopChroma(string layerName, string chromaName)
        {
            if(!Application.isPlaying)
                return;
            if (!this.layersLookup.TryGetValue(layerName, out var layer))
            {
                CSDebug.LogError("Layer " + StringHelper.Quoted(layerName) + " is not defined!");
                return;
            }
            layer.StopChroma(chromaName);
        }

        public void KeyColor(string layerName, KeyCode keyCode, Color32 color)
        {
            if(razerChromaManager.State == SystemState.NotInitialized || razerChromaManager.State == SystemState.Unavailable)
                return;
            if(!Application.isPlaying)
                return;
            // KeyCode.None is ignored before any layer lookup.
            if(keyCode == KeyCode.None)
               return;
            if (!this.layersLookup.TryGetValue(layerName, out var layer))
            {
                CSDebug.LogError("Layer " + StringHelper.Quoted(layerName) + " is not defined!");
                return;
            }
            layer.KeyColor(keyCode, color);
        }

        public void RemoveKeyColor(string layerName, KeyCode keyCode, Color32 color)
        {
            if(!Application.isPlaying)
                return;
            if(keyCode == KeyCode.None)
               return;
            if (!this.layersLookup.TryGetValue(layerName, out var layer))
            {
                CSDebug.LogError("Layer " + StringHelper.Quoted(layerName) + " is not defined!");
                return;
            }
            layer.RemoveKeyColor(keyCode, color);
       }

        public void ClearKeyColor(string layerName, KeyCode keyCode)
        {
            if(!Application.isPlaying)
                return;
            if(keyCode == KeyCode.None)
               return;
            if (!this.layersLookup.TryGetValue(layerName, out var layer))
            {
                CSDebug.LogError("Layer " + StringHelper.Quoted(layerName) + " is not defined!");
                return;
            }
            layer.ClearKeyColor(keyCode);
        }

        void GameLoop(object arg)
        {
            var ct = (CancellationToken)arg;
            // lastTime only advances on ticks that actually update. Time spent while the manager
            // is unavailable is delivered as one large delta when it becomes available again.
            var lastTime = SystemTime.timeSinceLaunch;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    Thread.Sleep(16);
                    if(this.razerChromaManager.State != SystemState.Available)
                      continue;

                    // Buffers are zeroed every tick, so a color persists only while an effect
                    // keeps writing it.
                    foreach (var item in this.colorBuffers)
                    {
                        Array.Clear(item.Value,0,item.Value.Length);
                    }

                    var currTime = SystemTime.timeSinceLaunch;
                    var deltaTime = currTime - lastTime;
                    lastTime = currTime;

                    for(int i = 0; i < this.layers.Count; ++i)
                    {
                        this.layers[i].Update(deltaTime, this.colorBuffers);
                    }
                    // After all layers have written, each device's finished buffer is sent in one
                    // call.
                    foreach (var item in this.colorBuffers)
                    {
                        RazerChromaUtils.SetCustomEffect(item.Key, item.Value);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
