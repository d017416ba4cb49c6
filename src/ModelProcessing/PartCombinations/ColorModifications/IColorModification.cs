/*
 * Contract for a step that takes one Color and returns a modified Color.
 */
using UnityEngine;

namespace ModelProcessing.PartCombinations.ColorModifications
{
    public interface IColorModification
    {
        Color Modify(Color color);
    }
}
