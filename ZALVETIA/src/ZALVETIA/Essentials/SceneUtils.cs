/*
 * Looks up scenes by bare file name among the scenes in build settings. When a name is not found
 * there, existence falls back to an Addressables check.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace ZALVETIA.Essentials
{
  public static class SceneUtils
  {
    public static bool DoesSceneExist(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        return false;
      }

      for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
      {
        string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
        int slash = scenePath.LastIndexOf("/");
        // Takes the text between the last slash and the last dot, so "Assets/Scenes/Main.unity"
        // gives "Main".
        string sceneName = scenePath.Substring(slash + 1, scenePath.LastIndexOf(".") - slash - 1);
        // The comparison ignores case, so "main" finds "Main".
        if (string.Compare(name, sceneName, true) == 0)
        {
          return true;
        }
      }

      // A name absent from build settings is passed unchanged to the Addressables lookup.
      if (AddressablesUtils.DoesAddressableResourceExists(name))
      {
        return true;
      }

      return false;
    }

    public static string GetFirstAvailableScene(List<string> ignoredScenes)
    {
      for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
      {
        string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
        int slash = scenePath.LastIndexOf("/");
        string sceneName = scenePath.Substring(slash + 1, scenePath.LastIndexOf(".") - slash - 1);
        // This Contains check is case-sensitive, unlike DoesSceneExist. ignoredScenes must not be
        // null.
        if (!ignoredScenes.Contains(sceneName))
        {
          return sceneName;
        }
      }

      // Returns null when every build scene is ignored or the build has no scenes.
      return null;
    }
  }
}
