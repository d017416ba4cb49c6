/*
 * Holds a raw path string and normalizes it on each Value() read.
 */
namespace TordeRel.Paths
{
    public class Path : APath
    {
        private readonly string path;

        public Path(string path)
        {
            this.path = path;
        }

        public override string Value()
        {
            // For example, "a\\b\\" yields "a/b".
            return path.Replace('\\', '/').TrimEnd('/');
        }
    }
}
