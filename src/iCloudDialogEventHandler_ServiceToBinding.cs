/*
 * Two bindings expose the confirm scene's static file pair to the UI. One returns the local or
 * cloud ContentWithTail; the other tells whether the chosen side is strictly newer.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;
using ZALVETIA.FileSystem;

public class iCloudDialogEventHandler_ConfirmSceneToContentBinding : ServiceToBinding<iCloudDialogEventHandler_ConfirmScene, ContentWithTail>
{
    public enum ContentType
    {
        Local,
        Cloud
    }
    [SerializeField]
    private ContentType contentType;

    protected override ContentWithTail GetData()
    {
        switch (contentType)
        {
            case ContentType.Local:
                return iCloudDialogEventHandler_ConfirmScene.LocalFile;
            case ContentType.Cloud:
                return iCloudDialogEventHandler_ConfirmScene.CloudFile;
            default:
                return null;
        }
    }
}
public class iCloudDialogEventHandler_ConfirmSceneToContentNewerBinding : ServiceToBinding<iCloudDialogEventHandler_ConfirmScene, bool>
{
    public enum ContentType
    {
        Local,
        Cloud
    }
    [SerializeField]
    private ContentType contentType;

    /// <summary>
    /// A missing tail counts as DateTime(0), so a side with a tail always wins. Equal timestamps
    /// make both answers false. Example: local written 2.44 hours ago and cloud 4.32 hours ago
    /// gives true for Local and false for Cloud.
    /// </summary>
    protected override bool GetData()
    {
        var localTimeStamp = iCloudDialogEventHandler_ConfirmScene.LocalFile.tail != null
            ? iCloudDialogEventHandler_ConfirmScene.LocalFile.tail.timestamp
            : new DateTime(0);
        var cloudTimeStamp = iCloudDialogEventHandler_ConfirmScene.CloudFile.tail != null
            ? iCloudDialogEventHandler_ConfirmScene.CloudFile.tail.timestamp
            : new DateTime(0);
        switch (contentType)
        {
            case ContentType.Local:
                return localTimeStamp > cloudTimeStamp;
            case ContentType.Cloud:
                return localTimeStamp < cloudTimeStamp;
            default:
                return false;
        }
    }
}
