/*
 * Routes clicks from a Unity Button or Toggle on this object or a parent into the abstract
 * OnClicked hook. AwakeEx resolves the references once. If a CSButtonClickDelegator sits in the
 * parent chain, the Button, Toggle and Selectable accessors read from it and no listeners are
 * registered here. Otherwise the nearest Button is used, and the nearest Toggle only when there is
 * no Button. OnEnableEx adds the listeners and OnDisableEx removes them; a Toggle counts as a
 * click only when it turns on. PreventPointerClick suppresses the hook and is cleared on every
 * disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Concrete implementation of this is used to make UI-Buttons bindable.
    /// OnClicked() gets called when button is clicked.
    /// </summary>
    public abstract class CSButton : InitializationBehaviour, IPointerExitHandler
    {
        private Button               _button    = null;
        private Toggle               _toggle    = null;
        private Selectable           _selectable = null;

        private CSButtonClickDelegator _clickDelegator = null;
        
        [ShowIf("ClickDelegatorAvailable")]
        [BoxGroup( "Click Delegator Configuration")]
        [SerializeField]
        [Tooltip( "Higher number gets invoked first")]
        private int        invokePriority     = 0;

        private bool referencesInitialized;
        
        #region Interface
        /// <summary>
        /// Called when the associated Button or Toggle gets clicked.
        /// </summary>
        protected abstract void OnClicked();
        
        /// <summary>
        /// When a delegator is present these accessors return the delegator's components, because
        /// the local fields are never filled in that case.
        /// </summary>
        protected Button Button
        {
            get
            {
                if( ! ClickDelegator)
                    return _button;
                return ClickDelegator._button;
            }
        }
        
        protected Toggle Toggle
        {
            get
            {
                if( ! ClickDelegator) 
                    return _toggle;
                return ClickDelegator._toggle;
            }
        }

        /// <summary>
        /// Selectable component associatied to this button.
        /// Either the Button or Toggle component gets used here.
        /// </summary>
        protected Selectable Selectable
        {
            get
            {
                if( ! ClickDelegator) 
                    return _selectable;
                return ClickDelegator._selectable;
            }
        }
        #endregion

        private bool UsesClickDelegator => _clickDelegator != null;
        
        internal CSButtonClickDelegator ClickDelegator => _clickDelegator;
        
        /// <summary>
        /// While true, _OnClicked returns before reaching OnClicked, for listener clicks and
        /// delegated clicks alike.
        /// </summary>
        public bool                PreventPointerClick { get; set;}
        
        /// <summary>
        /// Click delegator will only use the CSButton with the highest InvokePriority. This is the one with the highest z-Index.
        /// </summary>
        internal int InvokePriority => invokePriority;

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            InitializeReferences();
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            
            // Resets the once-only guard so a later InitializeReferences call searches the
            // hierarchy again.
            referencesInitialized = false;
        }

        private void InitializeReferences()
        {
            if( referencesInitialized)
                return;
            referencesInitialized = true;

            _clickDelegator = GetComponentInParent<CSButtonClickDelegator>();
            // GetComponentInParent also searches this object, so the result is dropped when it is
            // this very component; otherwise it would delegate to itself.
            if( _clickDelegator == this)
                _clickDelegator = null;
            
            if( UsesClickDelegator)
            {
                // Asks the delegator to resolve its references now, because the accessors read
                // them from the delegator and its own Awake may not have run yet.
                _clickDelegator.InitializeReferences();
            }
            else
            {   
                // A Button takes precedence over a Toggle: once one is found, _toggle stays null
                // and only onClick is listened to.
                _button = GetComponentInParent< Button>();
                if( _button != null)
                {
                    _selectable = _button;
                    return;
                }

                // This may also be null, which leaves _selectable null; the listener code and
                // OnPointerExit check for null before use.
                _toggle = GetComponentInParent< Toggle>();
                _selectable = _toggle;
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // With a delegator no listener is added here; InvokeDelegatedClick is the internal
            // entry point for delegated clicks.
            if( UsesClickDelegator)
                return;

            if( _button != null)
                _button.onClick.AddListener( _OnClicked);
            if( _toggle != null)
                _toggle.onValueChanged.AddListener( OnToggled);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            
            // This is cleared even for delegated buttons, so a suppression set earlier does not
            // outlive the disable.
            PreventPointerClick = false;
            
            if( UsesClickDelegator)
                return;
            
            if( _button != null)
                _button.onClick.RemoveListener( _OnClicked);
            if( _toggle != null)
                _toggle.onValueChanged.RemoveListener( OnToggled);
        }

        /// <summary>
        /// Fires the hook only on the off-to-on transition; turning a Toggle off produces no click.
        /// </summary>
        protected virtual void OnToggled( bool isOn)
        {
            if( isOn)
            {
                _OnClicked();
            }
        }
        
        internal void InvokeDelegatedClick() => _OnClicked();

        private void _OnClicked()
        {
            if( PreventPointerClick)
                return;
            
            OnClicked();
        }

        /// <summary>
        /// Clears the Selectable's selected state when the pointer leaves. Delegated buttons skip
        /// this step.
        /// </summary>
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if( ! UsesClickDelegator && _selectable != null)
            {
                _selectable.OnDeselect( eventData);
            }
        }
    }
}
