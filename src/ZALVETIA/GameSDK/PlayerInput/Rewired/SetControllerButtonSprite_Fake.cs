/*
 * Shows the sprite mapped to the fixed inputAction name on this Image, with no selectable
 * involved. Each service change marks it dirty, and LateUpdate then redoes the lookup once,
 * keeping the current sprite when no mapping is found.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class SetControllerButtonSprite_Fake : InitializationBehaviour
    {
        [SerializeField]
        private string inputAction;

        private Image image;

        private bool dirty;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll
            (
                base.AwakeEx()
            );
            this.image = this.GetComponent<Image>();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            this.dirty = true;
        }

        private void LateUpdate()
        {
            if (!this.dirty)
            {
                return;
            }
            this.dirty = false;
            var mapping = RewiredActionToSpriteMapping.GetSprite(inputAction, null, null);
            if (mapping == null)
            {
                return;
            }
            this.image.sprite = mapping.sprite;
            this.image.material = mapping.spriteMaterial;
        }
    }
}
