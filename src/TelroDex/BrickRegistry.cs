/*
 * Registry component for Brick, adding no members of its own.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
  public class BrickRegistry : RegistryComponent<Brick>
  {
  }
}
