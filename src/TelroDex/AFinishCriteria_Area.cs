namespace TelroDex
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using ZALVETIA.Essentials;

    /// <summary>
    /// A goal judged on the bodies inside an intersection area found up the hierarchy; a change of
    /// the area is reported through OnServiceChanged.
    /// </summary>
    public abstract class AFinishCriteria_Area : ALevelFinishCriteria
    {
        [Injected] private ARigidbodyIntersectionArea area;

        /// <summary>
        /// The bodies still inside the area.
        /// </summary>
        public IEnumerable<Rigidbody> IntersectingBodies => area.IntersectingBodies.Where(x => !x.exited).Select(x => x.rb);

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out area)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            area.RbEntered += Area_RbEntered;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            area.RbEntered -= Area_RbEntered;
        }

        protected virtual void Area_RbEntered(Rigidbody rigidbody)
        {
        }
    }
}
