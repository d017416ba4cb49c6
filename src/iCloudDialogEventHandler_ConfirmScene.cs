using System;
using UnityEngine;
using UnityEngine.SceneManagement;
#if __MACOS__ || __IOS__
using ZALVETIA.iCloud;
using ZALVETIA.iCloudEssentials;
# endif
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.FileSystem;

public class iCloudDialogEventHandler_ConfirmScene : AiCloudDialogEventHandler
{
    #region EditorField
    [SerializeField]
    private string sceneName = "CloudConflictScene";
    public string startSceneName;
    #endregion EditorField

    private static Response cloudResponse;

    #region Properties

    public override string StartSceneName => startSceneName;

    #endregion Properties

    #region Methods
    [CheatGuiInvokable(true, true)]
    public async void TestLoadScene()
    {
        if(cloudResponse != null && cloudResponse.Result == CallResult.IN_PROGRESS)
            return;
        cloudResponse = new Response();
        LocalFile = new ContentWithTail() { tail = new Tail() { contentChecksum = 123, timestamp = DateTime.UtcNow.AddHours(-2.44) } };
        CloudFile = new ContentWithTail() { tail = new Tail() { contentChecksum = 456, timestamp = DateTime.UtcNow.AddHours(-4.32) } };
        ShowDialog(LocalFile, CloudFile, cloudResponse);
        await cloudResponse;
        try
        {
            if (cloudResponse.Result == CallResult.SUCCEEDED)
            {
                AppRestarter.Restart(0, startSceneName);
            }
        }
        finally
        {
            cloudResponse = null;
        }
    }

    #endregion Methods

    #region Callbacks
    public static ContentWithTail LocalFile { get; private set; }
    public static ContentWithTail CloudFile { get; private set; }

    public override async void ShowDialog(ContentWithTail localFile, ContentWithTail cloudFile, Response response)
    {
        Debug.Log("[iCloudDialogEventHandler_ConfirmScene] ShowDialog called");
        cloudResponse = response;
        LocalFile = localFile;
        CloudFile = cloudFile;

        Debug.Log("[iCloudDialogEventHandler_ConfirmScene] SceneManager.LoadSceneAsync( " + sceneName.Quoted() + ", LoadSceneMode.Additive );");
        SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        Debug.Log("[iCloudDialogEventHandler_ConfirmScene] ShowDialog waiting for decision");
        await response;
        Debug.Log("[iCloudDialogEventHandler_ConfirmScene] End ShowDialog");
        SceneManager.UnloadSceneAsync(sceneName, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
    }

    public static void UseLocalFile()
    {
        if (cloudResponse != null && cloudResponse.Result == CallResult.IN_PROGRESS)
        {
            cloudResponse.Result = CallResult.FAILED;
            cloudResponse = null;
        }
    }
    public static void UseCloudFile()
    {
        if (cloudResponse != null && cloudResponse.Result == CallResult.IN_PROGRESS)
        {
            cloudResponse.Result = CallResult.SUCCEEDED;
            cloudResponse = null;
        }
    }
    #endregion Callbacks
}
