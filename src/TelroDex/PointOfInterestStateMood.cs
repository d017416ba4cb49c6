/*
 * Publishes a mood as an integer binding, derived from the current point-of-interest state string
 * through a list of state-to-mood-name pairs. The mood name is parsed into Minifigure.Moods and
 * its numeric value is published. Anything that cannot be resolved publishes 0. The mood is
 * recomputed only when the watched state binding has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestStateMood : RootBinding<int>
    {
        //---Private-Consts-and-Types------------------------//

        [Serializable]
        public class PoiStateMoodMapping
        {
            //---Private-Fields---------------------//
            [SerializeField]
            private string _state;
            [SerializeField]
            private string _mood;

            //---Base-Overrides-Methods-------------//

            //---Properties-------------------------//
            public string State => _state;
            public string Mood => _mood;

            //---Private-Methods--------------------//

            //---Events-Handling-Methods------------//

            //---Other-mehtods-(sorted-by-region)-//
        }

        //---Private-Events---------------------------------//


        //---Inspector-Fields---------------------------//
        [SerializeField]
        private List<PoiStateMoodMapping> mapping;
        [Injected]
        private IBinding<string> poiStateBinding;
        [SerializeField] private string poiStateBindingName;

        //---Private-Fields---------------------------------//

        //---Public-Events---------------------------------//

        //---Private-Properties-----------------------//

        //---Public-Properties------------------------//


        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//

        //---InitializationBehaviour-Methods----------//
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                                 base.AwakeEx(),
                                 GetService(out poiStateBinding, poiStateBindingName, false, true, true));
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // Other service changes are ignored, so the mood is republished only when the state
            // binding itself changed.
            if(HasChanged(poiStateBinding))
                UpdateMood();
        }

        private void UpdateMood()
        {
            var moodString = GetMoodName();
            
            // Enum.TryParse is case-sensitive here and also accepts a numeric string, which is
            // published as that number even if no member has it.
            if(String.IsNullOrWhiteSpace(moodString) == false 
               && Enum.TryParse(moodString, out Minifigure.Moods mood))
            {
                SetImmediate((int)mood);
            }
            else
            {
                // Blank names, names that are not Moods members, unmapped states and an unbound
                // source all fall back to 0.
                SetImmediate(0);
            }
        }

        private string GetMoodName()
        {
            if (poiStateBinding.IsBound == false)
                return null;

            // The first entry matching the state wins; later duplicates are ignored.
            var moodMapping = mapping.FirstOrDefault(x => x.State == poiStateBinding.Data);
            if (moodMapping == null)
                return null;

            return moodMapping.Mood;
        }

        //---Private-Methods-------------------------------//

        //---Update-methods---------------------------//

        //---Other-methods-(sorted-by-region)---------//
    }
}
