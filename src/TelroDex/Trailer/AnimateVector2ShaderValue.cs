/*
 * Writes the Vector4 shaderValue into the named vector property of the Image's material every
 * frame, in edit mode too, so animating the field drives the shader.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelroDex.Trailer
{
    [ExecuteInEditMode]
    public class AnimateVector2ShaderValue : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private string shaderProperty;

        public Vector4 shaderValue;

        private Material material;

        private void Update()
        {
            image.material.SetVector(shaderProperty, shaderValue);
        }
    }
}
