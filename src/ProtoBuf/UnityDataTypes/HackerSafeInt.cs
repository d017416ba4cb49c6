namespace ProtoBuf.UnityDataTypes
{
    /// <summary>
    /// An integer stored as two parts and a checksum.
    /// </summary>
    [ProtoContract]
    public class HackerSafeInt
    {
        [ProtoMember(1)]
        public int i1;

        [ProtoMember(2)]
        public int i2;

        [ProtoMember(3)]
        public int checksum;
    }
}
