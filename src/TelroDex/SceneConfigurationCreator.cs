/*
 * Picks a scene configuration from the prefix of the scene name. Only "Diorama" is recognised;
 * invalid scenes and any other prefix get UnknownSceneConfiguration.
 */
using UnityEngine.SceneManagement;

namespace TelroDex
{
    public static class SceneConfigurationCreator
    {
        public static ISceneConfiguration CreateConfiguration(Scene scene)
        {
            if (!scene.IsValid())
            {
                return new UnknownSceneConfiguration();
            }
            
            ISceneConfiguration sceneConfiguration;
            var sceneName = scene.name;
            var prefixEnd = sceneName.IndexOf('_');
            // The prefix ends at the first '_', or is the whole name if there is none:
            // "Diorama_Forest" and "Diorama" both give gameplay, "Dioramas_1" does not.
            switch (prefixEnd >= 0 ? sceneName[..prefixEnd] : sceneName)
            {
                case "Diorama":
                    sceneConfiguration = new GameplaySceneConfiguration();
                    break;
                default:
                    sceneConfiguration = new UnknownSceneConfiguration();
                    break;
            }
            
            return sceneConfiguration;
        }
    }
}
