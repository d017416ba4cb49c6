using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Game;

/// <summary>
/// Holds no members and does nothing at runtime.
/// </summary>
public class GDKConsoleCustomController : MonoBehaviour
{
}
