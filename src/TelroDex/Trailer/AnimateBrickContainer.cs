/*
 * Drops bricks into place when they are enabled. Each AnimateBrickOnEnable reads shared curves,
 * speed and start height from the nearest AnimateBrickContainer among its parents. It lifts itself
 * by heightOffsetStart along its up axis, then two coroutines scale it and move it back to its
 * enabled position over the same progress value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace TelroDex.Trailer
{
    public class AnimateBrickContainer : MonoBehaviour
    {
        public AnimationCurve scaleCurve;
        public AnimationCurve moveCurve;
        public float heightOffsetStart = 40f;
        public float speed = 1f;
    }

    public class AnimateBrickOnEnable : MonoBehaviour
    {
        private Vector3 sourcePos;
        private Vector3 targetPos;

        private AnimateBrickContainer animData;

        private void Awake()
        {
            animData = GetComponentInParent<AnimateBrickContainer>();
        }
        private void OnEnable()
        {
            // The target is whatever position the brick has at enable time, so re-enabling
            // mid-animation keeps the partly moved position as its new target.
            targetPos = transform.localPosition;

            transform.localPosition += transform.up * animData.heightOffsetStart;

            sourcePos = transform.localPosition;
            StartCoroutine(AnimatedBrick());
        }

        private IEnumerator AnimatedBrick()
        {
            StartCoroutine(ScaleBrick());
            StartCoroutine(MoveBrick());
            yield return null;
        }

        private IEnumerator ScaleBrick()
        {
            float lerpValue = 0;

            // Progress grows by deltaTime times speed, so with speed 1 the animation takes about
            // one second, and the last step evaluates the curve just past 1.
            while (lerpValue <= 1)
            {
                lerpValue += Time.deltaTime * animData.speed;

                float scale = animData.scaleCurve.Evaluate(lerpValue);

                transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
                yield return null;
            }
        }
        private IEnumerator MoveBrick()
        {
            float lerpValue = 0;

            while (lerpValue <= 1)
            {
                lerpValue += Time.deltaTime * animData.speed;

                // Unclamped, so curve values above 1 overshoot the target and values below 0 sit
                // beyond the start height.
                transform.localPosition = Vector3.LerpUnclamped(sourcePos, targetPos, animData.moveCurve.Evaluate(lerpValue));
                yield return null;
            }
        }
    }
}
