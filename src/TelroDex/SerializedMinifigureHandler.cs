/*
 * Places the minifigure when its scene loads and keeps the scene's saved pose up to date. AwakeEx
 * waits for the profiles, the scene handler and the NavMeshBuilder, then reads this scene's saved
 * data. A scene enter context wins over the savegame. After that, LateUpdate writes the transform
 * back into the same data object on every frame while the handler is active. The order value 200
 * makes Unity run this component after components that keep the default order 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ProtoBufModel;
using ProtoBuf.UnityDataTypes;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    [DefaultExecutionOrder(200)] // must be executed after MinifigureAnimatorUpdater
    public class SerializedMinifigureHandler : InitializationBehaviour
    {

        [Injected]
        private MinifigureProfile minifigureProfile;
        [Injected]
        private StateManager stateManager;
        [Injected]
        private SingleSceneHandler singleSceneHandler;
        [Injected]
        private WorldProfile levelsProfile;
        [SerializeField]
        private NavMeshAgent minifigureAgent;
        [SerializeField]
        private LayerState activeState;
        
        SerializedMinifigureSceneData serializedSceneData;
        
        /// <summary>
        /// Saving pauses while the layer state is unset or while the NavMeshAgent is disabled.
        /// </summary>
        private bool Active => stateManager.IsSet(activeState) && minifigureAgent.enabled;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out stateManager),
                GetService(out minifigureProfile),
                GetService(out singleSceneHandler),
                GetService(out levelsProfile),
                WaitForService<NavMeshBuilder>());
            // This has to run before SetPositionFromEnterContext, because that method writes the
            // new pose into serializedSceneData.
            bool profileHasData = minifigureProfile.GetSceneData(gameObject.scene.name, out serializedSceneData);
            
            // The savegame is used only when no enter context was applied and the profile holds
            // data for this scene.
            if (!SetPositionFromEnterContext() && profileHasData)
            {
                SetPositionFromSavegame();
            }

            levelsProfile.SetSerializedWorldCurrentScene(gameObject.scene.name);
        }
        
        private bool SetPositionFromEnterContext()
        {
            if (string.IsNullOrWhiteSpace(singleSceneHandler.SceneEnterContext))
            {
                return false;
            }
            
            // The context has the form "A" or "A;B": A is the POI name and B is an optional child
            // transform name.
            string[] poiData= singleSceneHandler.SceneEnterContext.Split(';');

            PointOfInterest poi = null;
            poi = Registry<PointOfInterest>.Elements.FirstOrDefault(x => x.Name == poiData[0]);
            if (poi == null)
            {
                CSDebug.LogError("EnterContext POI not found: " + poiData[0]);
                return false;
            }

            Transform spawnPoint = poi.transform;

            if (poiData.Length > 1) // name of the spawn point can be set with entercontext as well
            {
                // If no child has that name, the POI's own transform is kept as the spawn point.
                Transform tmpSpawn = spawnPoint.Find(poiData[1]);
                if (tmpSpawn != null)
                {
                    spawnPoint = tmpSpawn;
                }
            }

            transform.position = spawnPoint.position;
            transform.rotation = spawnPoint.rotation;

            // The enter-context pose is stored right away, so the saved data matches the new
            // position.
            UpdateSerializedMinifigure();

            return true;
        }
        
        private void SetPositionFromSavegame()
        {
            // If either saved field is missing, the transform stays as the scene placed it.
            if (serializedSceneData.minifigurePosition == null || serializedSceneData.minifigureRotation == null) return;
            transform.position = (Vector3)serializedSceneData.minifigurePosition;
            // The rotation is stored as a float4 and is converted through Vector4 back into a
            // quaternion.
            transform.rotation = ((Vector4)serializedSceneData.minifigureRotation).ToQuaternion();
        }
     
        private void UpdateSerializedMinifigure()
        {
            serializedSceneData.minifigurePosition = (float3)transform.position;
            serializedSceneData.minifigureRotation = (float4)transform.rotation.ToVector4();
        }
     
     
        private void LateUpdate()
        { 
            if (!Active) return;
            UpdateSerializedMinifigure();
        }
    }
}
