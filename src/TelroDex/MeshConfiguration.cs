using System;

namespace TelroDex
{
    /// <summary>
    /// How a brick's mesh is made up; a composite brick is built from several coloured parts and
    /// carries no colour of its own.
    /// </summary>
    [Serializable]
    public class MeshConfiguration
    {
        public bool isComposite;

        public bool IsComposite => isComposite;
    }
}
