/*
 * Fixes SetBindingDataButton's generic type to int, giving a concrete component type.
 */
using ZALVETIA.Essentials;
using NaughtyAttributes;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class SetIntBindingDataButton : SetBindingDataButton<int> {}
}
