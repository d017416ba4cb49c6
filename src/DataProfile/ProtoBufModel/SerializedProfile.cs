/*
 * Wraps a profile's bytes with a version string, defaulting to "1.0", for protobuf-net
 * serialization.
 */
using ProtoBuf;

namespace DataProfile.ProtoBufModel
{
[ProtoContract, ProtoBufHeaderAttribute("1.0")]
public class SerializedProfile
{
    [ProtoMember(1)]
    public byte[] profileData;

    [ProtoMember(2)]
    public string appProfileVersion = "1.0";
}
}
