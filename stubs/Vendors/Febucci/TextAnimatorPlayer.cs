// Stands in for TextAnimatorPlayer of Febucci's Text Animator for Unity (namespace Febucci.UI): the
// typewriter that shows a TextAnimator's letters one after the other. It holds its setting only.
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimatorPlayer : MonoBehaviour
    {
        public bool useTypeWriter = true;
    }
}
