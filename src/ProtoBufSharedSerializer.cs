/*
 * Serializes and deserializes a fixed set of seven types to and from the protocol buffer wire
 * format, using hand-written Write and Read overloads for each type. A type's position in
 * knownTypes is its integer key. GetKeyImpl maps a Type to that key, and Serialize and Deserialize
 * switch on it to call the matching typed overload. Writers emit a numeric field only when it
 * differs from zero and a string only when it is non-null. Readers loop over field headers, skip
 * unknown fields and leave fields absent from the stream at their incoming values. ProtoBufHeader
 * nests its metaData pairs as length-delimited sub-messages, so its Write and Read call the
 * KeyValuePair overloads.
 */
using System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics.CodeAnalysis;
using global::System.IO;
using global::System.Reflection;
using global::System.Runtime.Serialization;
using global::ProtoBuf;
using global::ProtoBuf.Meta;
using global::ProtoBuf.Serializers;
public sealed class ProtoBufSharedSerializer : global::ProtoBuf.Meta.TypeModel {
	/// <summary>
	/// The order of this array defines the keys, from Float16 at index 0 to KeyValuePair&lt;string,
	/// string&gt; at index 6. Serialize and Deserialize hard-code the same numbers, so inserting or
	/// reordering an entry means renumbering both switches.
	/// </summary>
	private static readonly global::System.Type[] knownTypes = new global::System.Type[]{typeof(global::ProtoBuf.UnityDataTypes.Float16), typeof(global::ProtoBuf.UnityDataTypes.float2), typeof(global::ProtoBuf.UnityDataTypes.float3), typeof(global::ProtoBuf.UnityDataTypes.float4), typeof(global::ProtoBuf.UnityDataTypes.HackerSafeInt), typeof(global::ProtoBufHeader), typeof(global::System.Collections.Generic.KeyValuePair<string, string>)};
	/// <summary>
	/// Writes float16 as varint field 1, with no subtype check or null handling, unlike the class
	/// writers below. A zero value writes nothing, so a zero Float16 produces an empty message.
	/// </summary>
	private static void Write(global::ProtoBuf.UnityDataTypes.Float16 instance, global::ProtoBuf.ProtoWriter dest) {
		switch (instance.float16) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteUInt16(instance.float16, dest);
				break;
			case default(ushort): 
				break;
		}
	}
	
	/// <summary>
	/// Fields are applied onto the value passed in, so a stream without field 1 returns that
	/// value's float16 unchanged. Unknown field numbers are skipped rather than rejected.
	/// </summary>
	private static global::ProtoBuf.UnityDataTypes.Float16 Read(global::ProtoBuf.UnityDataTypes.Float16 instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		// ReadFieldHeader returns 0 at the end of the current message or sub-message, which ends
		// the loop.
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			default: source.SkipField(); break;
			case 1: instance.float16 = source.ReadUInt16(); break;
		}
		return instance;
	}
	
	private static void Write(global::ProtoBuf.UnityDataTypes.float2 instance, global::ProtoBuf.ProtoWriter dest) {
		// Rejects derived types: the writer only knows float2's own fields, so
		// ThrowUnexpectedSubtype fails the call instead of writing a partial object.
		if ((object)((object)instance).GetType() != typeof(global::ProtoBuf.UnityDataTypes.float2)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::ProtoBuf.UnityDataTypes.float2), ((object)instance).GetType());
		// For example, x = 0 and y = 1.5 writes only field 2: tag byte 0x15, which is (2 << 3) | 5
		// for Fixed32, followed by the four little-endian bytes of 1.5f.
		switch (instance.x) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.x, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.y) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.y, dest);
				break;
			case default(float): 
				break;
		}
	}
	
	/// <summary>
	/// instance may be null. The object is created on the first field header and passed to
	/// NoteObject, so the reader records it as the object now being built.
	/// </summary>
	private static global::ProtoBuf.UnityDataTypes.float2 Read(global::ProtoBuf.UnityDataTypes.float2 instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			case 1: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float2(), source); } instance.x = source.ReadSingle(); break;
			case 2: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float2(), source); } instance.y = source.ReadSingle(); break;
			default: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float2(), source); } source.SkipField(); break;
		}
		// An empty message still yields a new float2 with x and y at 0, never null.
		if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float2(), source); }
		return instance;
	}
	
	/// <summary>
	/// Uses the same layout as float2, with z added as field 3. Zero components are omitted.
	/// </summary>
	private static void Write(global::ProtoBuf.UnityDataTypes.float3 instance, global::ProtoBuf.ProtoWriter dest) {
		if ((object)((object)instance).GetType() != typeof(global::ProtoBuf.UnityDataTypes.float3)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::ProtoBuf.UnityDataTypes.float3), ((object)instance).GetType());
		switch (instance.x) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.x, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.y) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.y, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.z) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.z, dest);
				break;
			case default(float): 
				break;
		}
	}
	
	/// <summary>
	/// Follows the float2 reader: the object is created on the first header, unknown fields are
	/// skipped, and components missing from the stream keep the values of a supplied instance.
	/// </summary>
	private static global::ProtoBuf.UnityDataTypes.float3 Read(global::ProtoBuf.UnityDataTypes.float3 instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			case 1: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float3(), source); } instance.x = source.ReadSingle(); break;
			case 2: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float3(), source); } instance.y = source.ReadSingle(); break;
			case 3: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float3(), source); } instance.z = source.ReadSingle(); break;
			default: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float3(), source); } source.SkipField(); break;
		}
		if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float3(), source); }
		return instance;
	}
	
	/// <summary>
	/// Fields 1 to 4 carry x, y, z and w, each as Fixed32 and each omitted when zero.
	/// </summary>
	private static void Write(global::ProtoBuf.UnityDataTypes.float4 instance, global::ProtoBuf.ProtoWriter dest) {
		if ((object)((object)instance).GetType() != typeof(global::ProtoBuf.UnityDataTypes.float4)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::ProtoBuf.UnityDataTypes.float4), ((object)instance).GetType());
		switch (instance.x) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.x, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.y) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.y, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.z) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.z, dest);
				break;
			case default(float): 
				break;
		}
		switch (instance.w) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, dest);
				global::ProtoBuf.ProtoWriter.WriteSingle(instance.w, dest);
				break;
			case default(float): 
				break;
		}
	}
	
	/// <summary>
	/// A supplied non-null instance is updated in place and returned, so the caller gets back the
	/// same object.
	/// </summary>
	private static global::ProtoBuf.UnityDataTypes.float4 Read(global::ProtoBuf.UnityDataTypes.float4 instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			case 1: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); } instance.x = source.ReadSingle(); break;
			case 2: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); } instance.y = source.ReadSingle(); break;
			case 3: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); } instance.z = source.ReadSingle(); break;
			case 4: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); } instance.w = source.ReadSingle(); break;
			default: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); } source.SkipField(); break;
		}
		if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.float4(), source); }
		return instance;
	}
	
	/// <summary>
	/// Writes i1, i2 and checksum as varint fields 1 to 3, exactly as stored. No value is
	/// recomputed here.
	/// </summary>
	private static void Write(global::ProtoBuf.UnityDataTypes.HackerSafeInt instance, global::ProtoBuf.ProtoWriter dest) {
		if ((object)((object)instance).GetType() != typeof(global::ProtoBuf.UnityDataTypes.HackerSafeInt)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::ProtoBuf.UnityDataTypes.HackerSafeInt), ((object)instance).GetType());
		switch (instance.i1) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteInt32(instance.i1, dest);
				break;
			case default(int): 
				break;
		}
		switch (instance.i2) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteInt32(instance.i2, dest);
				break;
			case default(int): 
				break;
		}
		switch (instance.checksum) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteInt32(instance.checksum, dest);
				break;
			case default(int): 
				break;
		}
	}
	
	/// <summary>
	/// Reads the three ints back verbatim into the instance, creating it on the first header if
	/// none was supplied.
	/// </summary>
	private static global::ProtoBuf.UnityDataTypes.HackerSafeInt Read(global::ProtoBuf.UnityDataTypes.HackerSafeInt instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			case 1: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.HackerSafeInt(), source); } instance.i1 = source.ReadInt32(); break;
			case 2: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.HackerSafeInt(), source); } instance.i2 = source.ReadInt32(); break;
			case 3: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.HackerSafeInt(), source); } instance.checksum = source.ReadInt32(); break;
			default: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.HackerSafeInt(), source); } source.SkipField(); break;
		}
		if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBuf.UnityDataTypes.HackerSafeInt(), source); }
		return instance;
	}
	
	/// <summary>
	/// The header uses field numbers 1, 2, 3 and 5. Field 4 is neither written nor read, so an
	/// incoming field 4 falls to the reader's default branch and is skipped.
	/// </summary>
	private static void Write(global::ProtoBufHeader instance, global::ProtoBuf.ProtoWriter dest) {
		if ((object)((object)instance).GetType() != typeof(global::ProtoBufHeader)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::ProtoBufHeader), ((object)instance).GetType());
		// A null version writes nothing. The reader then leaves version at whatever the new or
		// supplied header already holds.
		if(instance.version != null) {
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(instance.version, dest);
		}
		switch (instance.compressedDataByteCount) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteInt32(instance.compressedDataByteCount, dest);
				break;
			case default(int): 
				break;
		}
		switch (instance.compressedDataChecksum) {
			default: 
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest);
				global::ProtoBuf.ProtoWriter.WriteInt32(instance.compressedDataChecksum, dest);
				break;
			case default(int): 
				break;
		}
		// Each pair becomes its own repeated field-5 entry. A null list and an empty list both
		// write nothing, so the reader cannot tell them apart.
		if(instance.metaData != null) {
			foreach(global::System.Collections.Generic.KeyValuePair<string, string> value in instance.metaData) {
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, dest);
				// StartSubItem opens a length-delimited nested message, and EndSubItem closes it
				// once the pair's bytes are written.
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, dest);
				Write(value, dest);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
			}
		}
	}
	
	private static global::ProtoBufHeader Read(global::ProtoBufHeader instance, global::ProtoBuf.ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			// A null result from ReadString leaves version untouched.
			case 1: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); } string version = source.ReadString(); if(version != null) { instance.version = version; } break;
			case 2: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); } instance.compressedDataByteCount = source.ReadInt32(); break;
			case 3: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); } instance.compressedDataChecksum = source.ReadInt32(); break;
			case 5: 
				if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); }
				// Pairs are appended to the existing metaData list when there is one, so reading
				// into a populated header adds to its entries instead of replacing them.
				global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> list = instance.metaData;
				global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> original = list;
				if(list == null) { list = new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>>(); }
				// Caches 5 so the do-while can consume consecutive field-5 entries in one pass.
				// TryReadFieldHeader advances only when the next header has that same number.
				fieldNumber = source.FieldNumber;
				do {
					global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, string>> target = list;
					global::System.Collections.Generic.KeyValuePair<string, string> empty = default(global::System.Collections.Generic.KeyValuePair<string, string>);
					global::System.Collections.Generic.KeyValuePair<string, string> item = empty;
					// Each pair is a length-delimited sub-message. StartSubItem bounds the nested
					// Read to those bytes, so its ReadFieldHeader loop stops at the end of the
					// pair.
					global::ProtoBuf.SubItemToken itemToken = global::ProtoBuf.ProtoReader.StartSubItem(source);
					global::System.Collections.Generic.KeyValuePair<string, string> readItem = Read(item, source);
					global::ProtoBuf.ProtoReader.EndSubItem(itemToken, source);
					target.Add(readItem);
				} while (source.TryReadFieldHeader(fieldNumber));
				// The list is assigned back only when a new one was created, because an existing
				// list was already filled in place. For example, a null metaData followed by two
				// field-5 entries gives a new two-item list stored on the header.
				original = (object)list == (object)original ? null : list; if(original != null) { instance.metaData = original; }
				break;
			default: if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); } source.SkipField(); break;
		}
		if(instance == null) { global::ProtoBuf.ProtoReader.NoteObject(instance = new global::ProtoBufHeader(), source); }
		return instance;
	}
	
	/// <summary>
	/// Key is field 1 and Value is field 2, and either is omitted when null. A default pair
	/// therefore writes an empty sub-message.
	/// </summary>
	private static void Write(global::System.Collections.Generic.KeyValuePair<string, string> instance, global::ProtoBuf.ProtoWriter dest) {
		string value = instance.Key;
		if(value != null) {
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(value, dest);
		}
		value = instance.Value;
		if(value != null) {
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(value, dest);
		}
	}
	
	/// <summary>
	/// KeyValuePair is immutable, so key and value are gathered in locals seeded from the incoming
	/// pair, and a new pair is built after the loop. A field missing from the stream keeps its seed
	/// value.
	/// </summary>
	private static global::System.Collections.Generic.KeyValuePair<string, string> Read(global::System.Collections.Generic.KeyValuePair<string, string> instance, global::ProtoBuf.ProtoReader source) {
		string key = instance.Key;
		string value = instance.Value;
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader()) > 0) switch(fieldNumber) {
			case 1: string value0 = source.ReadString(); if(value0 != null) { key = value0; } break;
			case 2: string value1 = source.ReadString(); if(value1 != null) { value = value1; } break;
			default: source.SkipField(); break;
		}
		instance = new global::System.Collections.Generic.KeyValuePair<string, string>(key, value);
		return instance;
	}
	
	protected override int GetKeyImpl(global::System.Type type) {
		// The cast to IList uses Array's IndexOf, which returns -1 for a type not in the list. The
		// match is exact, so a subclass of float2 is not found.
		return ((global::System.Collections.IList)knownTypes).IndexOf(type);
	}
	/// <summary>
	/// key comes from GetKeyImpl. A key with no matching case writes nothing.
	/// </summary>
	protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest) {
		switch (key) {
		case 0: Write((global::ProtoBuf.UnityDataTypes.Float16)value, dest); break;
		case 1: Write((global::ProtoBuf.UnityDataTypes.float2)value, dest); break;
		case 2: Write((global::ProtoBuf.UnityDataTypes.float3)value, dest); break;
		case 3: Write((global::ProtoBuf.UnityDataTypes.float4)value, dest); break;
		case 4: Write((global::ProtoBuf.UnityDataTypes.HackerSafeInt)value, dest); break;
		case 5: Write((global::ProtoBufHeader)value, dest); break;
		case 6: Write((global::System.Collections.Generic.KeyValuePair<string, string>)value, dest); break;
		default: return;
		}
	}
	
	/// <summary>
	/// Keys 0 and 6 go through helpers because Float16 and KeyValuePair are value types here, and
	/// unboxing a null value directly would throw. The class cases accept a null cast and let Read
	/// create the object.
	/// </summary>
	protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source) {
		switch (key) {
		case 0: return ReadFloat16(value, source);
		case 1: return Read((global::ProtoBuf.UnityDataTypes.float2)value, source);
		case 2: return Read((global::ProtoBuf.UnityDataTypes.float3)value, source);
		case 3: return Read((global::ProtoBuf.UnityDataTypes.float4)value, source);
		case 4: return Read((global::ProtoBuf.UnityDataTypes.HackerSafeInt)value, source);
		case 5: return Read((global::ProtoBufHeader)value, source);
		case 6: return ReadKeyValuePair(value, source);
		// Unknown keys return null rather than throwing.
		default: return null;
		}
	}
	/// <summary>
	/// A null value starts from default(Float16), which has float16 = 0, and the result is boxed
	/// back to object.
	/// </summary>
	internal static object ReadFloat16(object value, global::ProtoBuf.ProtoReader source) { return(value == null) ? Read(default(global::ProtoBuf.UnityDataTypes.Float16), source) : Read((global::ProtoBuf.UnityDataTypes.Float16)value, source);  }
	/// <summary>
	/// A null value starts from a pair whose Key and Value are both null, and the fields read from
	/// the stream replace them.
	/// </summary>
	internal static object ReadKeyValuePair(object value, global::ProtoBuf.ProtoReader source) { return(value == null) ? Read(default(global::System.Collections.Generic.KeyValuePair<string, string>), source) : Read((global::System.Collections.Generic.KeyValuePair<string, string>)value, source);  }
}
