/*
 * Holds option settings for protobuf-net serialization: one global string map, and one string map
 * per device, keyed by a string.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DataProfile.ProtoBufModel
{
[ProtoContract, ProtoBufHeaderAttribute("2.0")]
public class SerializedOptions
{
    [ProtoMember(1)]
    public Dictionary<string, string> globalOptions = new Dictionary<string, string>();

    [ProtoMember(2)]
    public Dictionary<string, Dictionary<string, string>> deviceOptions = new Dictionary<string, Dictionary<string, string>>();
}
}
