/*
 * Forwards each click to the source input delegator, which moves a brick in the serialized jump
 * direction, optionally rotated into view space.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BrickJumpButton : CSButton<BrickJump_InputDelegator>
    {
        [UnityEngine.SerializeField] private BrickJump_InputDelegator.JumpDirection jumpDirection = default;
        [UnityEngine.SerializeField] bool rotateToViewSpace = false;

        protected override void OnClicked()
        {
            Source.MoveBrick(jumpDirection, rotateToViewSpace);
        }
    }
}
