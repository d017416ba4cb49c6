using System.Linq;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;
using System.IO.Compression;
using ZALVETIA.MRBPhysics;
using ZALVETIA.GameCollections;
using UnityEngine.SceneManagement;
using GameObject = UnityEngine.GameObject;
using CinemachineVirtualCamera = Cinemachine.CinemachineVirtualCamera;
using ProtoBufModel;
using UnityEngine;

/*
 * This class handles a profile handler that shall manage the data storage for worlds.
 */

namespace TelroDex
{
        public class WorldProfile : AProfileDataHandler
        {
        [SerializeField] private List<World> worlds;
        
        public override string ProfileDataHandlerId => "Worlds";
        
        public SerializedWorlds SerializedWorlds { get; private set; }

        
        /*
         * Gets an established object as World when its name is given as parameter.
         * The worlds are searched in the profile
         */
        public World GetWorldByName(string worldName)
        {
            return worlds.FirstOrDefault(x => x.WorldName == worldName);
        }

        /*
         * Returns a World object by Scene
         */
        public World GetWorldByScene(Scene scene)
        {
            return worlds.FirstOrDefault(x => x.Scenes.Any(y => y.ScenePath == scene.path));
        }

        public World GetWorldBySceneName(string sceneName)
        {
            return worlds.FirstOrDefault(x => x.Scenes.Any(y => y.SceneName == sceneName));
        }
        
        /// <summary>
        /// Marks the profile changed so the reset data gets written, which a plain ClearData call
        /// does not do.
        /// </summary>
        [CheatGuiInvokable(true, true)]
        private void ClearDataCheat()
        {
            ClearData();
            SetChanged();
        }
        
        
        /// <summary>
        /// Clearing replaces the whole SerializedWorlds object, so references held elsewhere to the
        /// old one stop being updated.
        /// </summary>
        public override void ClearData()
        {
          
            CreateInitialProfile();
            
        }

       
        public override void CreateInitialProfile()
        {
            SerializedWorlds = new SerializedWorlds();
                
               
                
        }

       
        public override byte[] Serialize()
        {
            var status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, SerializedWorlds, null, false, out var data);
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
                CSDebug.LogError($"Error serializing SerializedWorlds!\n{status}");

            return data;
        }
        
        
        public override void Deserialize(byte[] data)
        {
            // On any failure the profile falls back to a fresh empty SerializedWorlds rather than
            // keeping the previous one, so stored scenes for all worlds are lost.
            var status = ProtoBufModelsSerializer.Deserialize(Config_Lego.ProfileSerializer, data, out SerializedWorlds serializedWorlds, out _);
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                CSDebug.LogError($"Error deserializing SerializedLevels! (Creating default)\n{status}");
                CreateInitialProfile();
                return;
            }

            SerializedWorlds = serializedWorlds;
        }
        


        /// <summary>
        /// Yields null when the world is not configured or, in debug builds, when any of its scene
        /// references is blank; callers must check for null.
        /// </summary>
        public void GetSerializedWorld(World world, out SerializedWorld serializedWorld)
        {
            serializedWorld = null;
            var existingWorld = worlds.FirstOrDefault(x => x.WorldName == world.WorldName);
            if (!existingWorld)
            {
                CSDebug.LogError($"No mapped scenes for world {world.Quoted()} found!", this);
                return;
            }

            if (Config_Essentials.DebugBuild)
            {
                if (existingWorld.Scenes.Any(x => string.IsNullOrWhiteSpace((string)x)))
                {
                    CSDebug.LogError("Missing scene references in scenes config", existingWorld);
                    return;
                }
            } 

            // An existing entry keeps its stored scene; only a newly created entry is pointed at
            // the world's first scene.
            if (GetOrCreateSerializedWorld(world, out serializedWorld)) return; // Return if the world already exists as defined by the world-name, given from data-structure
       
            serializedWorld.sceneName = existingWorld.Scenes.First().SceneName; // Otherwise it is set to the first scene of the world
        }
        
        /*
         * This method stores the given scene as the current scene of the world it belongs to, so the world
         * can be reentered at that scene later (e.g. through a portal)
         */
        public void SetSerializedWorldCurrentScene(string sceneName)
        {
            // If a scene belongs to several worlds, the first world in the configured list wins.
            var existingWorld = worlds.FirstOrDefault(x => x.Scenes.Any(y => y.SceneName == sceneName));
            if (!existingWorld)
            {
                CSDebug.LogError($"Scene {sceneName.Quoted()} is not mapped to any world", this);
                return;
            }
            
            // Creates the entry when the world was never saved, so the scene is stored either way.
            GetOrCreateSerializedWorld(existingWorld, out var serializedWorld);
            serializedWorld.sceneName = sceneName;
        }

        /*
         * Finds the serialized entry of the given world, or creates and adds one.
         * Returns true if the entry already existed.
         */
        private bool GetOrCreateSerializedWorld(World world, out SerializedWorld serializedWorld)
        {
            serializedWorld = SerializedWorlds.serializedWorlds.FirstOrDefault(x => x.worldName == world.WorldName);
            if (serializedWorld != null) return true;

            serializedWorld = new SerializedWorld() {worldName = world.WorldName};
            SerializedWorlds.serializedWorlds.Add(serializedWorld);

            return false;
        }
    }
}
