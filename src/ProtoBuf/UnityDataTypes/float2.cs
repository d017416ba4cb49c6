/*
 * A pair of floats that protobuf saves as members 1 and 2.
 */
namespace ProtoBuf.UnityDataTypes
{
    [ProtoContract]
    public class float2
    {
        [ProtoMember(1)]
        public float x;

        [ProtoMember(2)]
        public float y;
    }
}
