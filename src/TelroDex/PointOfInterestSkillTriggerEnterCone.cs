/*
 * Adds a facing check to the skill trigger: it fires only if the selected minifigure faces roughly
 * the same horizontal direction as this object, otherwise it latches until the figure leaves the
 * area.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestSkillTriggerEnterCone : PointOfInterestSkillTrigger
    {
        //---Private-Consts-and-Types------------------------//

        //---Private-Events---------------------------------//

        //---Inspector-Fields---------------------------//
        [SerializeField] private float coneAngle = 45f;

        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        [SerializeField] private string selectedMinifigureBindingName;
        //---Private-Fields---------------------------------//

        //---Public-Events---------------------------------//

        //---Private-Properties-----------------------//
        protected override Func<TriggerPredicateResult> TriggerPredicate => _TriggerPredicate;

        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//
        private TriggerPredicateResult _TriggerPredicate()
        {
            // Both forward vectors are reduced to their X and Z parts, so the vertical component
            // is dropped.
            var minifigureDir = Vector3Helper.XZ(selectedMinifigureBinding.Data.transform.forward);

            var thisDir = Vector3Helper.XZ(transform.forward);

            // Compares against the cosine of half the cone: with coneAngle 45 the threshold is cos
            // 22.5°, about 0.92, so for level unit directions up to 22.5° either side passes.
            if (Vector2.Dot(minifigureDir, thisDir) > Mathf.Cos(coneAngle * Mathf.Deg2Rad / 2f))
                return TriggerPredicateResult.Ok;

            // Blocking until exit stops the check from retrying, so turning around inside the area
            // does not fire; the figure must leave and re-enter.
            return TriggerPredicateResult.BlockUntilExit;
        }

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//

        //---InitializationBehaviour-Methods----------//
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                                 base.AwakeEx(),
                                 GetService(out selectedMinifigureBinding, selectedMinifigureBindingName));
        }
    }
}
