/*
 * Declares an empty MonoBehaviour with no fields, methods or behaviour of its own.
 */
using UnityEngine;
using ZALVETIA.Essentials;

public class GDKConsoleCustomController : MonoBehaviour
{
}
