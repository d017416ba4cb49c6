// Stand-in for UnityEngine.UI.Selectable (with Navigation, ColorBlock, SpriteState, AnimationTriggers): interactable, selection state and navigation links.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
            colorMultiplier = 1.0f,
            fadeDuration = 0.1f
        };
    }

    /// <summary>
    /// SpriteState is empty here, while Unity's holds the highlighted, pressed, selected and
    /// disabled sprites that the SpriteSwap transition uses.
    /// </summary>
    [Serializable]
    public struct SpriteState
    {
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string selectedTrigger = "Selected";
        public string disabledTrigger = "Disabled";
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        /// <summary>
        /// OnEnable and OnDisable fill and empty this list, but it is never exposed; Unity gives
        /// the same set through Selectable.allSelectablesArray and allSelectableCount.
        /// </summary>
        private static readonly List<Selectable> _selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool isPointerInside { get; set; }
        private bool isPointerDown;
        private bool hasSelection;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public Animator animator => GetComponent<Animator>();

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                // A selectable that stops being interactable loses the selection, as in Unity.
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (isPointerDown)
                    return SelectionState.Pressed;
                if (hasSelection)
                    return SelectionState.Selected;
                if (isPointerInside)
                    return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        /// <summary>Interactable, and not switched off by a parent CanvasGroup.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                        return false;
                    if (group.ignoreParentGroups)
                        break;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            // Unlike Unity, disabling here only clears the flags and runs no return to the normal
            // look; with the Animation transition, Unity also sets the normal trigger at this
            // point.
            _selectables.Remove(this);
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            base.OnDisable();
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>Applies the state's trigger to the animator when the transition is Animation; nothing is drawn.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // ColorTint and SpriteSwap stop here and have no effect, while Unity tints the target
            // graphic with the ColorBlock colours or swaps in the SpriteState sprite.
            if (!gameObject.activeInHierarchy || m_Transition != Transition.Animation)
                return;

            var anim = animator;
            if (anim == null || !anim.isActiveAndEnabled || anim.runtimeAnimatorController == null)
                return;

            string trigger;
            switch (state)
            {
                case SelectionState.Highlighted: trigger = m_AnimationTriggers.highlightedTrigger; break;
                case SelectionState.Pressed: trigger = m_AnimationTriggers.pressedTrigger; break;
                case SelectionState.Selected: trigger = m_AnimationTriggers.selectedTrigger; break;
                case SelectionState.Disabled: trigger = m_AnimationTriggers.disabledTrigger; break;
                default: trigger = m_AnimationTriggers.normalTrigger; break;
            }
            if (string.IsNullOrEmpty(trigger))
                return;
            anim.ResetTrigger(m_AnimationTriggers.normalTrigger);
            anim.ResetTrigger(m_AnimationTriggers.highlightedTrigger);
            anim.ResetTrigger(m_AnimationTriggers.pressedTrigger);
            anim.ResetTrigger(m_AnimationTriggers.selectedTrigger);
            anim.ResetTrigger(m_AnimationTriggers.disabledTrigger);
            anim.SetTrigger(trigger);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnLeft()
        {
            // This stub follows only Explicit links, so Automatic, Horizontal and Vertical give
            // null here and in the three methods below; Unity instead searches the active
            // selectables for the nearest one in that direction.
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null;
        }

        public Selectable FindSelectableOnRight()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null;
        }

        public Selectable FindSelectableOnUp()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null;
        }

        public Selectable FindSelectableOnDown()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            OnSetProperty();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            OnSetProperty();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            OnSetProperty();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            OnSetProperty();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            OnSetProperty();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            OnSetProperty();
        }
    }
}
