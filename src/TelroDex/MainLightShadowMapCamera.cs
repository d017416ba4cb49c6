/*
 * Supplies a fixed orthographic shadow-map camera for the main light, centred on the marching cube
 * grid and sized to cover the whole padded world grid. The projection matrix and a temporary
 * camera used for culling share the half size from HalfSize, so the shadow box reaches halfSize in
 * every direction from the centre.
 */
using ZALVETIA.Essentials.Math;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal.MainLightShadowMap;

namespace TelroDex
{
    public class MainLightShadowMapCamera : UnityEngine.Rendering.Universal.MainLightShadowMap.MainLightShadowMapCamera
    {
        public override Vector3 Position()
        {
            // The grid is looked up anew on each call, and its center becomes the shadow camera
            // position.
            return (Vector3)FindAnyObjectByType<MarchingCubeGrid>().Center;
        }

        public override Matrix4x4 ProjectionMatrix()
        {
            float halfSize = HalfSize();
            // A cube from -halfSize to +halfSize on all three axes, depth included, so geometry
            // behind the position also casts shadows.
            return Matrix4x4.Ortho(-halfSize, halfSize, -halfSize, halfSize, -halfSize, halfSize);
        }

        public override ScriptableCullingParameters CullingParameters(Quaternion lightRotation)
        {
            ScriptableCullingParameters parameters;

            // A throwaway camera, placed at the grid center and turned to the light, exists only
            // to obtain culling parameters.
            var shadowCameraGo = new GameObject("ShadowCamera") { hideFlags = HideFlags.DontSave };
            shadowCameraGo.transform.SetPositionAndRotation(Position(), lightRotation);
            var shadowCamera = shadowCameraGo.AddComponent<Camera>();
            Write(shadowCamera);
            if (!shadowCamera.TryGetCullingParameters(out parameters))
            {
                Debug.LogError("Could not get shadow camera culling parameters in " + shadowCameraGo.scene.name + "!");
            }
            // Destroyed at once so no camera object lingers; DontSave keeps it out of saved
            // scenes.
            DestroyImmediate(shadowCameraGo);

            return parameters;
        }

        private float HalfSize()
        {
            Vector3Int gridSizeChunks = new Vector3Int(12, 27, 12);
            Vector3Int chunkSize = new Vector3Int(160, 72, 160);
            // The overhang adds twice the grid size on x and z; y gets none.
            Vector3Int overhangPerSide = LegoGrid.gridSize.WithY(0) * 2;
            // Without the overhang this is 12×160, 27×72, 12×160 = 1920, 1944, 1920.
            Vector3Int paddedGridSize = gridSizeChunks * chunkSize + overhangPerSide;
            Vector3Int squaredSize = paddedGridSize * paddedGridSize;
            // Diagonal of the padded box, so the shadow box covers it at any light rotation; 20
            // extra units add margin.
            float cubeDiagonal = Mathf.Sqrt(squaredSize.x + squaredSize.y + squaredSize.z);
            float addLength = 20;
            return cubeDiagonal / 2 + addLength;
        }
        
        private void Write(Camera shadowCamera)
        {
            float halfSize = HalfSize();
            shadowCamera.orthographic = true;
            shadowCamera.aspect = 1;
            shadowCamera.rect = new Rect(0, 0, 1, 1);
            // A negative near plane, matching the projection matrix, lets the camera see behind
            // its position.
            shadowCamera.nearClipPlane = -halfSize;
            shadowCamera.farClipPlane = halfSize;
            shadowCamera.orthographicSize = halfSize;
        }
    }
}
