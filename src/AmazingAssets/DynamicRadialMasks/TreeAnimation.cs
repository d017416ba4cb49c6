/*
 * Plays the attached Animation once each time the mask value sampled at this object's position
 * enters the band between 0.4 and 0.6. Leaving the band re-arms it.
 */
using UnityEngine;
 
 
namespace AmazingAssets.DynamicRadialMasks
{
    public class TreeAnimation : MonoBehaviour
    {
        public DRMController drmController;
        private Animation animation;
 
 
        /// <summary>
        /// Stops the animation from restarting while the value stays inside the band. It is cleared
        /// only when the value leaves the band.
        /// </summary>
        private bool animationHasPlayed = false;
 
 
 
        void Start()
        {
            animation = transform.GetComponent<Animation>();   
        }
 
 
 
        void Update()
        {
            float value = drmController.GetMaskValue(transform.position);
 
            if (value > 0.4 && value < 0.6f)
            {
                if (animation.isPlaying == false && animationHasPlayed == false)
                {
                    animation.Play();
                    animationHasPlayed = true;
                }
            }
            else
            {
                animationHasPlayed = false;
            }
        }
    }
}
