/*
 * Writes shaderValue into the named float property of the Image's material every frame, in edit
 * mode too, so animating the public field drives the shader.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelroDex.Trailer
{
    [ExecuteInEditMode]
    public class AnimateFloatShaderValue : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private string shaderProperty;

        public float shaderValue;

        private Material material;

        private void Update()
        {
            image.material.SetFloat(shaderProperty, shaderValue);
        }
    }
}
