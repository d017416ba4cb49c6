/*
 * Inspector fixture in which int0 carries two OnValueChanged attributes, each naming one of the
 * two private logging methods.
 */
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class OnValueChangedTest : MonoBehaviour
    {
        /// <summary>
        /// The attribute refers to its method by a name string, so renaming a method requires
        /// changing this string too.
        /// </summary>
        [OnValueChanged("OnValueChangedMethod1")]
        [OnValueChanged("OnValueChangedMethod2")]
        public int int0;
        public OnValueChangedNest1 nest1;

        private void OnValueChangedMethod1()
        {
            Debug.LogFormat("int0: {0}", int0);
        }

        private void OnValueChangedMethod2()
        {
            Debug.LogFormat("int0: {0}", int0);
        }
    }
}
