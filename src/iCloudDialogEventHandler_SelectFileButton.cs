/*
 * A dialog button that picks the local or cloud file. A click calls the matching static method of
 * iCloudDialogEventHandler_ConfirmScene, which completes a pending response with FAILED for local
 * or SUCCEEDED for cloud. After each enable, the button stays non-interactable for one second.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;

public class iCloudDialogEventHandler_SelectFileButton : CSButton
{
    public enum ContentType
    {
        Local,
        Cloud
    }
    [SerializeField]
    private ContentType contentType;
    /// <summary>
    /// Fetched or added on first use, so the button works whether or not the prefab carries one.
    /// </summary>
    private InteractabilityHandler interactabilityHandler;
    private bool wasDestroyed;
    protected void SetInteractable(bool interactable)
    {
        if (interactabilityHandler == null)
        {
            interactabilityHandler = GetComponent<InteractabilityHandler>();
            if (interactabilityHandler == null)
                interactabilityHandler = gameObject.AddComponent<InteractabilityHandler>();
        }
        interactabilityHandler.SetInteractable(this, interactable);
    }

    protected override async void OnEnableEx()
    {
        base.OnEnableEx();
        SetInteractable(false);
        // The delay can outlive the object; wasDestroyed, set in OnDestroyEx, stops the code from
        // touching a destroyed component.
        await Task.Delay(1000);
        if (wasDestroyed)
        {
            Debug.Log("iCloudDialogEventHandler_SelectFileButton was destroyed while waiting to become active");
            return;
        }
        SetInteractable(true);
    }

    protected override void OnDestroyEx()
    {
        wasDestroyed = true;
        base.OnDestroyEx();
    }

    protected override void OnClicked()
    {
        base.OnServiceChanged();
        switch (contentType)
        {
            case ContentType.Local:
                iCloudDialogEventHandler_ConfirmScene.UseLocalFile();
                break;
            case ContentType.Cloud:
                iCloudDialogEventHandler_ConfirmScene.UseCloudFile();
                break;
        }
    }
}
