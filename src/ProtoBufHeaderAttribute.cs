using System;

/// <summary>
/// Names the format version of a saved model; ProtoBufModelsSerializer writes it into the header
/// and compares it on reading.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ProtoBufHeaderAttribute : Attribute
{
    public string Version { get; }

    public ProtoBufHeaderAttribute(string version)
    {
        Version = version;
    }
}
