// Stands in for Unity's UnityEngine.Rendering.CommandBuffer: a named list of rendering commands; nothing renders.
namespace UnityEngine.Rendering
{
    public class CommandBuffer : System.IDisposable
    {
        public string name { get; set; }

        public void Clear() { }

        public void Release() { }

        public void Dispose() { }
    }
}
