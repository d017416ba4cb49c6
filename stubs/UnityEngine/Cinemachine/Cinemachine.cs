// Stands in for the Cinemachine package (namespace Cinemachine): virtual cameras, their POV and framing
// transposer stages, the brain on the output camera and CinemachineCore. Holds what is set; no camera is
// blended or moved. A virtual camera is live while it is active and enabled.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
    }

    [System.Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;
        public Vector2 LensShift;

        public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    [System.Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_InputAxisValue;
        public float m_MinValue;
        public float m_MaxValue;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public string Name => name;

        public abstract Transform LookAt { get; set; }

        public abstract Transform Follow { get; set; }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }

        public override Transform Follow { get => m_Follow; set => m_Follow = value; }

        /// <summary>The pipeline stage of type T: a component of that type on this camera or below it.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachinePOV : CinemachineComponentBase
    {
        public AxisState m_VerticalAxis;
        public AxisState m_HorizontalAxis;
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance = 10f;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        internal static readonly List<CinemachineBrain> _active = new List<CinemachineBrain>();

        public Camera OutputCamera => GetComponent<Camera>();

        public void ManualUpdate()
        {
        }

        private void OnEnable() => _active.Add(this);

        private void OnDisable() => _active.Remove(this);
    }

    public sealed class CinemachineCore
    {
        public static CinemachineCore Instance { get; } = new CinemachineCore();

        public int BrainCount
        {
            get
            {
                _ = CinemachineBrain._active.RemoveAll(b => b == null);
                return CinemachineBrain._active.Count;
            }
        }

        public CinemachineBrain GetActiveBrain(int index) => index < BrainCount ? CinemachineBrain._active[index] : null;

        public bool IsLive(ICinemachineCamera vcam) => vcam is CinemachineVirtualCameraBase camera && camera != null && camera.isActiveAndEnabled;
    }
}
