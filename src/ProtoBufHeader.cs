using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Written before every saved model: its version, the size and checksum of the compressed payload
/// (0 when uncompressed) and free metadata. ProtoBufSharedSerializer reads and writes it.
/// </summary>
[ProtoContract]
public class ProtoBufHeader
{
    [ProtoMember(1)]
    public string version;

    [ProtoMember(2)]
    public int compressedDataByteCount;

    [ProtoMember(3)]
    public int compressedDataChecksum;

    [ProtoMember(5)]
    public List<KeyValuePair<string, string>> metaData;

    public ProtoBufHeader()
    {
    }

    /// <summary>
    /// A model without the attribute gets a header without a version.
    /// </summary>
    public ProtoBufHeader(ProtoBufHeaderAttribute attribute)
    {
        version = attribute?.Version;
    }
}
