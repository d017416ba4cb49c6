/*
 * Holds a named, ordered list of active effects (animations and single-key colors) and runs them
 * each tick into the shared device buffers. The main-thread Play, Stop, Key and Clear calls and
 * the background Update all take lockObj, so the list is never changed during iteration. Effects
 * come from static pools shared by all layers. They are returned to their pool either when removed
 * explicitly or when Update finds them inactive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
    [System.Serializable]
    public class RazerChromaEffectsLayer
    {
        [SerializeField] string layerName = null;
        /// <summary>
        /// Passed to every animation started on this layer.
        /// </summary>
        [SerializeField] [HideInInspector] bool blend = false;
        [SerializeField] int rgbThreshold = 1;

        /// <summary>
        /// Static, so every layer draws from and returns to the same pools.
        /// </summary>
        private static GenericObjectPool<RazerChromaAnimationEffect> AnimationEffectPool = new GenericObjectPool<RazerChromaAnimationEffect>(capacity: 5, maxOverdraft: 2);
        private static GenericObjectPool<RazerChromaKeyEffect>       KeyEffectPool       = new GenericObjectPool<RazerChromaKeyEffect>      (capacity: 15, maxOverdraft: 5);

        public string LayerName => this.layerName;

        private object lockObj = new object();
        List<IRazerChromaEffect> effects = new List<IRazerChromaEffect>();

        internal void PlayChroma (string name, bool loop)
        {
            lock (this.lockObj)
            {
                if (loop)
                {
                    //prevent looping effect with same name to run twice
                    var current = this.effects.FirstOrDefault(x=>(x is RazerChromaAnimationEffect el && el.Name == name)) as RazerChromaAnimationEffect;
                    if (current != null && current.Active)
                        return;
                }

                    RazerChromaAnimationEffect effect;
                    AnimationEffectPool.GetObject(out effect);

                    effect.Init(name, loop, blend, this.rgbThreshold);
                    effects.Add(effect);
            }
        }

        internal void StopChroma(string name)
        {
            lock (this.lockObj)
            {
                // Stops and removes only the first animation with this name. Any duplicates keep
                // playing.
                var effect = this.effects.FirstOrDefault(x=>(x is RazerChromaAnimationEffect el && el.Name == name)) as RazerChromaAnimationEffect;
                if (effect == null)
                    return;
                effect.Stop();
                AnimationEffectPool.ReturnObject(effect);
                effects.Remove(effect);
            }
        }

        internal void KeyColor (KeyCode keyCode, Color32 color)
        {
            lock (this.lockObj)
            {
                RazerChromaKeyEffect effect;
                KeyEffectPool.GetObject(out effect);
                // The effect is added even if Init marks it inactive because the key has no Razer
                // mapping. Update then returns it to the pool on the next tick.
                this.effects.Add(effect);
                effect.Init (keyCode, color);
            }
        }

        internal void RemoveKeyColor (KeyCode keyCode, Color32 color)
        {
            lock (this.lockObj)
            {
                // Matches on key and the r, g and b channels only, so alpha is ignored. Only the
                // first match is removed.
                var effect = this.effects.FirstOrDefault(x=>(x is RazerChromaKeyEffect el && el.Key == keyCode && el.Color.r == color.r && el.Color.g == color.g && el.Color.b == color.b)) as RazerChromaKeyEffect;
                if (effect == null)
                    return;
                effect.Stop();
                KeyEffectPool.ReturnObject(effect);
                this.effects.Remove(effect);
            }
        }

        internal void ClearKeyColor (KeyCode keyCode)
        {
            lock (this.lockObj)
            {
                RazerChromaKeyEffect effect;
                // Repeats the search until no effect for this key remains, removing every color
                // stacked on it.
                while ((effect = this.effects.FirstOrDefault(x=>(x is RazerChromaKeyEffect el && el.Key == keyCode)) as RazerChromaKeyEffect) != null)
                {
                    effect.Stop();
                    KeyEffectPool.ReturnObject(effect);
                    this.effects.Remove(effect);
                }
            }
        }

        internal void ClearAll()
        {
            lock (this.lockObj)
            {
                // The index is never advanced: each pass removes the element at position 0, so the
                // loop ends when the list is empty.
                for(int i = 0; i < this.effects.Count; )
                {
                   var effect = this.effects[i];
                   effect.Stop();
                   if(effect is RazerChromaAnimationEffect anim)
                      AnimationEffectPool.ReturnObject(anim);
                   else if(effect is RazerChromaKeyEffect key)
                      KeyEffectPool.ReturnObject(key);
                   this.effects.Remove(effect);
                }
            }
        }

        internal void Update(double deltaTime, Dictionary<RZDEVICE, int[]> colorBuffers)
        {
            lock (this.lockObj)
            {
                for(int i = 0; i < effects.Count; ++i)
                {
                    var item = effects[i];
                    if(item == null) continue;
                    // Inactive effects, whether stopped or finished, are recycled here.
                    // RemoveAt(i--) keeps the index on the element that shifted into slot i.
                    if(item.Active == false)
                    {
                        if(item is RazerChromaAnimationEffect anim)
                            AnimationEffectPool.ReturnObject(anim);
                        else if(item is RazerChromaKeyEffect key)
                            KeyEffectPool.ReturnObject(key);
                        effects.RemoveAt(i--);
                        continue;
                    }
                    // Effects write in list order, so a later entry can overwrite colors set by an
                    // earlier one within the same layer.
                    item.Update(deltaTime, colorBuffers);
                }
            }
        }
    }
}
