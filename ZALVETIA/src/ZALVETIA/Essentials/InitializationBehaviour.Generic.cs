/*
 * Generic bases that declare one to three injected source fields, each paired with a serialized
 * name, and fill them during the asynchronous awake step. AwakeEx hands the base awake sequence
 * together with one GetService lookup per source to WaitAll. FormerlySerializedAs keeps values
 * stored under the older sourceName1, sourceName2 and sourceName3 names when upgrading serialized
 * data.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVETIA.Essentials
{
    public class InitializationBehaviour<T> : InitializationBehaviour
    {
        [SerializeField]
        protected string sourceName;

        [Injected]
        protected T source;

        protected override IEnumerable AwakeEx()
        {
            // The source field is passed by out, so the lookup writes the found service straight
            // into it.
            return WaitAll(base.AwakeEx(), GetService(out source, sourceName));
        }
    }

    public class InitializationBehaviour<T, U> : InitializationBehaviour
    {
        [SerializeField, FormerlySerializedAs("sourceName1")]
        protected string source1Name;

        [Injected]
        protected T source1;

        [SerializeField, FormerlySerializedAs("sourceName2")]
        protected string source2Name;
        [Injected]
        protected U source2;

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(base.AwakeEx(), GetService(out source1, source1Name), GetService(out source2, source2Name));
        }
    }

    public class InitializationBehaviour<T, U, V> : InitializationBehaviour
    {
        [SerializeField,FormerlySerializedAs("sourceName1")]
        protected string source1Name;

        [Injected]
        protected T source1;

        [SerializeField, FormerlySerializedAs("sourceName2")]
        protected string source2Name;
        [Injected]
        protected U source2;

        [SerializeField, FormerlySerializedAs("sourceName3")]
        protected string source3Name;
        [Injected]
        protected V source3;

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(base.AwakeEx(), GetService(out source1, source1Name), GetService(out source2, source2Name), GetService(out source3, source3Name));
        }
    }
}
