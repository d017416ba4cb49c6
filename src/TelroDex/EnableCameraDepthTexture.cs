/*
 * Sets the main camera to render a depth texture once on Awake, also in the editor.
 */
using UnityEngine;

namespace TelroDex
{
    [ExecuteInEditMode]
    public class EnableCameraDepthTexture : MonoBehaviour
    {
        private void Awake()
        {
            Camera.main.depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
