/*
 * Declares an empty MonoBehaviour with no fields, methods or behaviour of its own.
 */
using Rewired;
using UnityEngine;

public class DisableRewiredInputModuleTouchInput_PlayStation : MonoBehaviour
{
}
