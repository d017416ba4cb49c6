// Stands in for UnityEngine.UnityException: the exception type Unity's API throws.
namespace UnityEngine
{
    public class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
