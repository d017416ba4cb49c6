namespace ProtoBuf.UnityDataTypes
{
    /// <summary>
    /// A half-precision float kept as its raw 16 bits.
    /// </summary>
    [ProtoContract]
    public struct Float16
    {
        [ProtoMember(1)]
        public ushort float16;
    }
}
