/*
 * Two serializable nesting levels, each holding one field drawn as a progress bar with a maximum
 * of 100.
 */
using System;

namespace NaughtyAttributes.Test
{
    [Serializable]
    public class ProgressBarNest1
    {
        [ProgressBar("Mana", 100, EColor.Blue)]
        public float mana = 25;
        public ProgressBarNest2 nest2;
    }

    [Serializable]
    public class ProgressBarNest2
    {
        [ProgressBar("Stamina", 100, EColor.Green)]
        public float stamina = 75;
    }
}
