using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A binary writer/reader: values are written one after another and must be read back in the
/// same order with the same types. Strings, byte arrays and lists keep null apart from empty.
/// ICustomUnitySerialization values write and read their own members.
/// </summary>
public class UnitySerializer
{
	private readonly MemoryStream stream;
	private readonly BinaryWriter writer;
	private readonly BinaryReader reader;

	/// <summary>
	/// An empty serializer to write to.
	/// </summary>
	public UnitySerializer() : this(null)
	{
	}

	/// <summary>
	/// A serializer that reads data written by another one. After Clear it can be written to again.
	/// </summary>
	public UnitySerializer(byte[] data)
	{
		stream = new MemoryStream();
		stream.Write(data ?? new byte[0], 0, data?.Length ?? 0);
		stream.Position = 0;
		writer = new BinaryWriter(stream, Encoding.UTF8);
		reader = new BinaryReader(stream, Encoding.UTF8);
	}

	/// <summary>
	/// Everything written so far.
	/// </summary>
	public byte[] ByteArray
	{
		get
		{
			writer?.Flush();
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Drops everything written so far.
	/// </summary>
	public void Clear()
	{
		writer.Flush();
		stream.SetLength(0);
	}

	public static void Serialize(UnitySerializer serializer, string value)
	{
		serializer.writer.Write(value != null);
		if (value != null)
		{
			serializer.writer.Write(value);
		}
	}

	public static void Serialize(UnitySerializer serializer, byte[] value)
	{
		serializer.writer.Write(value == null ? -1 : value.Length);
		if (value != null)
		{
			serializer.writer.Write(value);
		}
	}

	public static void Serialize(UnitySerializer serializer, Vector3 value)
	{
		serializer.writer.Write(value.x);
		serializer.writer.Write(value.y);
		serializer.writer.Write(value.z);
	}

	/// <summary>
	/// Writes a string, byte array, Vector3, ICustomUnitySerialization or a list of these.
	/// </summary>
	public static void Serialize(UnitySerializer serializer, object value)
	{
		switch (value)
		{
			case string text:
				Serialize(serializer, text);
				break;
			case byte[] bytes:
				Serialize(serializer, bytes);
				break;
			case Vector3 vector:
				Serialize(serializer, vector);
				break;
			case ICustomUnitySerialization custom:
				custom.Serialize(serializer);
				break;
			case IList list:
				serializer.writer.Write(list.Count);
				foreach (object item in list)
				{
					Serialize(serializer, item);
				}
				break;
			case null:
				throw new ArgumentNullException(nameof(value), "UnitySerializer cannot write a null object of unknown type");
			default:
				throw new NotSupportedException("UnitySerializer cannot write " + value.GetType().FullName);
		}
	}

	public static string DeserializeString(UnitySerializer serializer)
	{
		return serializer.reader.ReadBoolean() ? serializer.reader.ReadString() : null;
	}

	public static byte[] DeserializeByteArray(UnitySerializer serializer)
	{
		int length = serializer.reader.ReadInt32();
		return length < 0 ? null : serializer.reader.ReadBytes(length);
	}

	public static Vector3 DeserializeVector3(UnitySerializer serializer)
	{
		return new Vector3(serializer.reader.ReadSingle(), serializer.reader.ReadSingle(), serializer.reader.ReadSingle());
	}

	/// <summary>
	/// Reads a value of the given type, written by Serialize(UnitySerializer, object).
	/// ICustomUnitySerialization types are created with their parameterless constructor (which
	/// may be private) and then read their own members.
	/// </summary>
	public static object Deserialize(UnitySerializer serializer, Type type)
	{
		if (type == typeof(string))
		{
			return DeserializeString(serializer);
		}
		if (type == typeof(byte[]))
		{
			return DeserializeByteArray(serializer);
		}
		if (type == typeof(Vector3))
		{
			return DeserializeVector3(serializer);
		}
		if (typeof(ICustomUnitySerialization).IsAssignableFrom(type))
		{
			var custom = (ICustomUnitySerialization)Activator.CreateInstance(type, true);
			custom.Deserialize(serializer);
			return custom;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type itemType = type.GetGenericArguments()[0];
			int count = serializer.reader.ReadInt32();
			var list = (IList)Activator.CreateInstance(type, count);
			for (int i = 0; i < count; i++)
			{
				list.Add(Deserialize(serializer, itemType));
			}
			return list;
		}
		throw new NotSupportedException("UnitySerializer cannot read " + type.FullName);
	}
}
