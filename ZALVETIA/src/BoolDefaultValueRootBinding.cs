/*
 * Closes the generic DefaultValueRootBinding over bool as a concrete, non-generic class.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;


public class BoolDefaultValueRootBinding : DefaultValueRootBinding<bool>
{
}
