/*
 * An object that writes itself into a given Unity rendering CommandBuffer.
 */
using UnityEngine.Rendering;

namespace TordeRel.Geometry
{
  public interface ICommandBufferCamera
  {
    void Write(CommandBuffer commandBuffer);
  }
}
