/*
 * Plays the direct children as a flipbook. From Start, it activates each child in turn for
 * interval seconds and deactivates it before moving to the next. It repeats the sequence while
 * loop is true.
 */
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    public class BrickStopMotionEffect : MonoBehaviour
    {
        public float interval;
        public bool loop;

        void Start()
        {
            StartCoroutine(Animation());
        }

        IEnumerator Animation()
        {
            do
            {
                foreach (Transform child in this.transform)
                {
                    child.gameObject.SetActive(true);
                    yield return new WaitForSeconds(interval);
                    child.gameObject.SetActive(false);
                }
            } while (loop);
        }
    }
}
