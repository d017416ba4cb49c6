/*
 * A registry component for Brick_Base that declares no members of its own.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class NavigateBrickRegistry : RegistryComponent<Brick_Base>
    {
          
    }
}
