/*
 * Tells the element manipulation lock whether the mouse is over an object on the UI layer,
 * registering on enable and unregistering on disable. IsManipulating is worked out lazily. The
 * first read in a frame raycasts through the current EventSystem at the mouse position and caches
 * the result, so later reads in that frame reuse it. Cancel has an empty body.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UIBlock is something is hovering over it.
/// </summary>
public class MouseOverUIManipulator : MonoBehaviour, IElementManipulator
{
    #region GameSDK_IElementManipulator
    public string ManipulatorIdentifier{ get { return "PointerOverUI"; } }
    public bool IsManipulating{ get
        {
            if(lastCheckedFrameCount < Time.frameCount)
            {
                lastCheckedFrameCount = Time.frameCount;
                UpdateIsManipulating();
            }
            return _isManipulating; 
        }
    }
    public void Cancel()
    {}
    #endregion

    // We already had this in, so might as well reuse it.
    LayerMask blockingLayers;

    int lastCheckedFrameCount = -1;

    bool _isManipulating;
    PointerEventData pointerEventData;

    void Awake()
    {
        pointerEventData = new PointerEventData(EventSystem.current);
        // Bitmask with only the UI layer's bit set, used to test the layers of hit objects.
        blockingLayers = 1 << LayerMask.NameToLayer("UI");
    }

    void OnEnable()
    {
        ElementManipulationLock.RegisterManipulator(this);
    }

    void OnDisable()
    {
        ElementManipulationLock.UnRegisterManipulator(this);
    }

    List<RaycastResult> raycastHelper = new List<RaycastResult>();

    public void UpdateIsManipulating()
    {
        // Any pointer type other than mouse reports false without raycasting.
        if(PointerTypeManager.instance.LastPointerType != PointerTypeManager.PointerType.MOUSE)
        {
            _isManipulating = false;
            return;
        }

        pointerEventData.position = Input.mousePosition;
        // The same result list is reused for every raycast instead of allocating a new one each
        // frame.
        EventSystem.current.RaycastAll(pointerEventData, raycastHelper);

        for (int i = 0; i < raycastHelper.Count; i++)
        {
            var result = raycastHelper[i];
            if(result.isValid)
            {
                // The first valid hit on the UI layer returns true; valid hits on other layers are
                // skipped, and if none match, the result falls through to false.
                _isManipulating = blockingLayers.ContainsLayer(result.gameObject.layer);
                if (_isManipulating)
                {
                    return;
                }
            }
        }
        
        _isManipulating = false;
    }
}
