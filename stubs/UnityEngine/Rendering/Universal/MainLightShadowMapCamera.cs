// Stands in for MainLightShadowMapCamera of the game's customised URP package (namespace
// UnityEngine.Rendering.Universal.MainLightShadowMap; not part of stock URP): a component that tells the
// main light's shadow pass where to place its shadow map, how to project it and what to cull. The
// stand-in has no shadow pass that asks it.
using UnityEngine;

namespace UnityEngine.Rendering.Universal.MainLightShadowMap
{
    public abstract class MainLightShadowMapCamera : MonoBehaviour
    {
        public abstract Vector3 Position();

        public abstract Matrix4x4 ProjectionMatrix();

        public abstract ScriptableCullingParameters CullingParameters(Quaternion lightRotation);
    }
}
