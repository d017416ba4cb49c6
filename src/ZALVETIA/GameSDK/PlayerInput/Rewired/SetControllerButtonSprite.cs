/*
 * Keeps an Image showing the controller button sprite mapped to an injected RewiredSelectable's
 * action. The first service change after each enable refreshes the sprite at once. Later changes
 * only mark it dirty, and LateUpdate then refreshes it at most once per frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Serialization;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class SetControllerButtonSprite : InitializationBehaviour
    {
        [Injected]
        private RewiredSelectable selectable;

        [SerializeField, FormerlySerializedAs("onlyUpdateWhenPerformable"), 
        Tooltip("Most of the time Buttons will not be visible when not performable so this option is redundant. But sometimes (i.e. Peristent Button-Legend anywhere on screen) some buttons are still visible even when another map is active. But then you would get errors or wrong mappings when another InputFocusStack is active and i.e. the mapped action cannot be found. Activate this option to search inputFocusStack upwards forfirst matching stack with this selectable and update with action from this' stack category")]
        private bool updateBasedOnInputFocusStackMapCategory;

        private Image image;

        private bool updateImmediate;
        private bool dirty;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll
            (
                base.AwakeEx(), 
                base.GetService(out this.selectable)
            );
            this.image = this.GetComponent<Image>();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Makes the next OnServiceChanged refresh at once instead of waiting for LateUpdate.
            this.updateImmediate = true;
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (this.updateImmediate)
            {
                this.updateImmediate = false;
                this.UpdateImmediate();
            }
            else
            {
                // Several changes in one frame collapse into a single refresh in LateUpdate.
                this.dirty = true;
            }
        }

        private void LateUpdate()
        {
            if (!this.dirty)
            {
                return;
            }
            this.dirty = false;
            this.UpdateImmediate();
        }

        private void UpdateImmediate()
        {
            // Selectables that handle neither ListenOnAction nor DummyAction get no sprite update.
            if (!this.selectable.Handling.HasFlag(RewiredSelectable.HandlingEnum.ListenOnAction) && !this.selectable.Handling.HasFlag(RewiredSelectable.HandlingEnum.DummyAction))
            {
                return;
            }

            RewiredActionToSpriteMapping.SpriteAndMaterial sprite = null;
            // With this option set, a sprite is looked up only while the selectable is not
            // performable, using the controller map of the first matching input focus stack; while
            // it is performable the image stays as it is.
            if (updateBasedOnInputFocusStackMapCategory)
            {
                if (this.selectable == null || (this.selectable.Performable == false))
                {
                    sprite = RewiredActionToSpriteMapping.GetSprite(this.selectable.Action, null, InputFocusStack.GetFirstMatchingStackControllerMap(this.selectable.InputFocusStackNames));
                }
            }
            else
            {
                sprite = RewiredActionToSpriteMapping.GetSprite(this.selectable.Action);
            }
            // A failed lookup keeps the current sprite and material rather than clearing them.
            if (sprite == null)
            {
                return;
            }
            this.image.sprite = sprite.sprite;
            this.image.material = sprite.spriteMaterial;
        }
    }
}
