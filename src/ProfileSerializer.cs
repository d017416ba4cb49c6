using System;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// The protobuf model of the game's profile sections (the ProtoBufModel types). Their layout is
/// read from the [ProtoContract]/[ProtoMember] attributes into a runtime model, which does the
/// work; the keys this model hands out are that model's keys, so nested types resolve alike.
/// </summary>
public sealed class ProfileSerializer : TypeModel
{
    private readonly RuntimeTypeModel model = RuntimeTypeModel.Create();
    private readonly Func<Type, int> getKey;
    private readonly Action<int, object, ProtoWriter> serialize;
    private readonly Func<int, object, ProtoReader, object> deserialize;

    public ProfileSerializer()
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        Type type = typeof(RuntimeTypeModel);
        getKey = (Func<Type, int>)type.GetMethod("GetKeyImpl", flags, null, new[] { typeof(Type) }, null)
            .CreateDelegate(typeof(Func<Type, int>), model);
        serialize = (Action<int, object, ProtoWriter>)type.GetMethod("Serialize", flags, null, new[] { typeof(int), typeof(object), typeof(ProtoWriter) }, null)
            .CreateDelegate(typeof(Action<int, object, ProtoWriter>), model);
        deserialize = (Func<int, object, ProtoReader, object>)type.GetMethod("Deserialize", flags, null, new[] { typeof(int), typeof(object), typeof(ProtoReader) }, null)
            .CreateDelegate(typeof(Func<int, object, ProtoReader, object>), model);
    }

    protected override int GetKeyImpl(Type key) => getKey(key);

    protected override void Serialize(int key, object value, ProtoWriter dest) => serialize(key, value, dest);

    protected override object Deserialize(int key, object value, ProtoReader source) => deserialize(key, value, source);
}
