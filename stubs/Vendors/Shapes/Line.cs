// Stands in for Line of the Shapes library (Freya Holmér; namespace Shapes): a line component that holds
// its local end points and dash offset. Nothing is drawn.
using UnityEngine;

namespace Shapes
{
    public class Line : MonoBehaviour
    {
        [SerializeField] private Vector3 start = Vector3.zero;
        [SerializeField] private Vector3 end = Vector3.right;
        [SerializeField] private float dashOffset;

        public Vector3 Start { get => start; set => start = value; }

        public Vector3 End { get => end; set => end = value; }

        public float DashOffset { get => dashOffset; set => dashOffset = value; }
    }
}
