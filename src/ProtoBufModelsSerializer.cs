/*
 * Packs a protobuf model into bytes and back. A length-prefixed ProtoBufHeader, written with the
 * shared serializer, comes first, followed by the model written with the caller's TypeModel. In
 * the compressed form the model bytes are CLZF2-compressed, and the header records their byte
 * count and Adler-32 checksum; a count that is not positive marks the plain form.
 * DeserializeMetaData reads only the header, while Deserialize also checks, decompresses and
 * either reads the model or hands it to an upgrade callback when versions differ. Failures come
 * back as status values rather than exceptions.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;


public static class ProtoBufModelsSerializer
{
    /// <summary>
    /// Result codes for all three operations; AllOk has the same value as Success, so both compare
    /// equal.
    /// </summary>
    public enum DeSerializationStatus
    {
        Exception = 0,
        StreamNotAvailable,
        FileCorrupt,
        ChecksumMismatch,
        Success,

        // Other name callers use.
        AllOk = Success
    }

    /// <summary>
    /// Null data or any exception while writing returns Exception and leaves bytes null. A null
    /// metaData is stored as an empty list. This method does not set the header's compressed byte
    /// count on the plain path, and Deserialize reads the model uncompressed whenever that count is
    /// not positive.
    /// </summary>
    public static DeSerializationStatus Serialize<T>(TypeModel serializer,T data, List<KeyValuePair<string,string>> metaData, bool compressAndSecure, out byte[] bytes)
    {
        bytes = null;
        if (data == null)
        {
            Debug.LogError("Can not save NULL profile to memory");
            return DeSerializationStatus.Exception;
        }

        try
        {
            

            // Includes inherited attributes; null when T has none, and passed into the header as
            // it is.
            ProtoBufHeaderAttribute headerAttribute = typeof(T).GetCustomAttributes(typeof(ProtoBufHeaderAttribute), true).FirstOrDefault() as ProtoBufHeaderAttribute;


            using (var memoryStream = new MemoryStream())
            {
                var serializerHeader = new ProtoBufHeader(headerAttribute) { metaData = metaData ?? new List<KeyValuePair<string, string>>() };

                MemoryStream dataSerializationStream = null;
                if (compressAndSecure)
                {
                    dataSerializationStream = new MemoryStream();
                    // Written with the runtime type of data and its own length prefix, so after
                    // decompression it reads back with DeserializeWithLengthPrefix exactly as in
                    // the plain layout.
                    serializer.SerializeWithLengthPrefix(dataSerializationStream, data, data.GetType(), PrefixStyle.Base128, 0);

                    byte[] packedBytes = CLZF2.Compress(dataSerializationStream.ToArray());
                    dataSerializationStream = new MemoryStream(packedBytes);
                    // The checksum covers the compressed bytes, which is what Deserialize verifies
                    // before decompressing; the int cast keeps the low 32 bits, and the reader
                    // compares the same way.
                    ulong dataAdler32Checksum = ZALVETIA.Essentials.Math.Adler32.ComputeChecksum(packedBytes);

                    serializerHeader.compressedDataByteCount = packedBytes.Length;
                    serializerHeader.compressedDataChecksum = (int)dataAdler32Checksum;
                }

                var subSerializer = new ProtoBufSharedSerializer();
                // The header must come first: readers parse it from the start of the buffer to
                // learn whether compressed bytes follow, and how many.
                subSerializer.SerializeWithLengthPrefix(memoryStream, serializerHeader, serializerHeader.GetType(), PrefixStyle.Base128, 0);


                //write data
                if (dataSerializationStream != null)
                {
                    // The compressed bytes are appended with no length prefix; the header's byte
                    // count alone delimits them.
                    dataSerializationStream.WriteTo(memoryStream);
                }
                else
                {
                    serializer.SerializeWithLengthPrefix(memoryStream, data, data.GetType(), PrefixStyle.Base128, 0);
                }

                
                bytes = memoryStream.ToArray();
                memoryStream.Close();
                dataSerializationStream?.Close();


                return DeSerializationStatus.Success;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception during SerializeProfile: " + e.Message);
            return DeSerializationStatus.Exception;
        }
    }


    /// <summary>
    /// Parses only the leading header to recover its metadata list and leaves the model bytes
    /// untouched. Any exception, including from a null or truncated buffer, yields Exception with
    /// metaData still null.
    /// </summary>
    public static DeSerializationStatus DeserializeMetaData(byte[] bytes, out List<KeyValuePair<string,string>> metaData)
    {
        metaData = null;

        try
        {
            using (var memoryStream = new MemoryStream(bytes))
            {
                if (memoryStream == null)
                {
                    Debug.LogError("Can not create memory stream for sceneData");
                    return DeSerializationStatus.StreamNotAvailable;
                }

                var subSerializer = new ProtoBufSharedSerializer();

                ProtoBufHeader header;
                header = (ProtoBufHeader)subSerializer.DeserializeWithLengthPrefix(memoryStream, null, typeof(ProtoBufHeader), PrefixStyle.Base128, 0);
                metaData = header.metaData ?? new List<KeyValuePair<string, string>>();
                return DeSerializationStatus.Success;
            }
        }
        catch(Exception e)
        {
            return DeSerializationStatus.Exception;
        }
    }

    /// <summary>
    /// Used instead of the normal deserializer when the stored version differs from T's attribute
    /// version. It gets the stream positioned at the model data, raw or decompressed, plus both
    /// version strings; returning null counts as failure.
    /// </summary>
    public delegate T OnDeserializationHeaderVersionUpgrade<T>(MemoryStream dataStream, string oldVersion, string newVersion);

    /// <summary>
    /// Returns Success only if a non-null model was produced. When the header cannot be parsed,
    /// data stays default and metaData null; once the header parses, metaData is filled even if
    /// later steps fail.
    /// </summary>
    public static DeSerializationStatus Deserialize<T>(TypeModel serializer, byte[] bytes, out T data, out List<KeyValuePair<string, string>> metaData, OnDeserializationHeaderVersionUpgrade<T> versionUpgradeFunction = null, Type fallbackHeaderType = null)
    {
        data = default(T);
        metaData = null;
        MemoryStream memoryStream = null;
        try
        {
            using (memoryStream = new MemoryStream(bytes))
            {
                if (memoryStream == null)
                {
                    Debug.LogError("Can not create memory stream for profile");
                    return DeSerializationStatus.StreamNotAvailable;
                }

                var subSerializer = new ProtoBufSharedSerializer();

                // These defaults stand for an uncompressed payload unless the header says
                // otherwise.
                int compressedDataBytesCount = 0;
                int compressedDataChecksum = 0;
                string v;
                // Header failures are logged here and rethrown to the outer handler, which returns
                // Exception.
                try
                {
                    ProtoBufHeader header = (ProtoBufHeader)subSerializer.DeserializeWithLengthPrefix(memoryStream, null, typeof(ProtoBufHeader), PrefixStyle.Base128, 0);
                    compressedDataBytesCount = header.compressedDataByteCount;
                    compressedDataChecksum = header.compressedDataChecksum;
                    v = header.version;
                    metaData = header.metaData ?? new List<KeyValuePair<string, string>>();
                }
                catch (Exception e)
                {
                    Debug.LogError("Deserializing Header failed!");
                    throw e;
                }


                MemoryStream dataMemoryStream = null;
                try
                {
                    // Compressed layout: exactly this many bytes must follow the header. For
                    // example, a header claiming 500 bytes with only 300 left makes Read return
                    // 300, so the result is FileCorrupt before any checksum is computed.
                    if (compressedDataBytesCount > 0)
                    {
                        byte[] compressedDataBytes = new byte[compressedDataBytesCount];
                        if (memoryStream.Read(compressedDataBytes, 0, compressedDataBytesCount) != compressedDataBytesCount)
                        {
                            return DeSerializationStatus.FileCorrupt;
                        }

                        ulong checksum = ZALVETIA.Essentials.Math.Adler32.ComputeChecksum(compressedDataBytes);
                        
                        // Both sides keep only the low 32 bits through the int cast, so this
                        // matches what Serialize stored.
                        if ((int)checksum != compressedDataChecksum)
                        {
                            return DeSerializationStatus.ChecksumMismatch;
                        }

                        //uncompress
                        dataMemoryStream = new MemoryStream(CLZF2.Decompress(compressedDataBytes));
                    }
                    else
                    {
                        // Plain layout: the model is read from the same stream, which is already
                        // positioned just past the header.
                        dataMemoryStream = memoryStream;
                    }

                    var modelAttribute = typeof(T).GetCustomAttributes(typeof(ProtoBufHeaderAttribute), true).FirstOrDefault() as ProtoBufHeaderAttribute;
                    // A mismatch is only seen when T carries the attribute; without it the stored
                    // version is ignored. A mismatch with no upgrade function fails as Exception
                    // instead of reading old data with the new model.
                    if (modelAttribute != null && modelAttribute.Version != v)
                    {
                        Debug.Log("[ProtoBufModelsSerializer] Model of type " + typeof(T).ToString() + " was upgraded.\nSerialized version is " + v + ". New version is " + modelAttribute.Version + "\n" + (versionUpgradeFunction == null ? "No Upgrade function provided!" : "Upgrade function gets called!"));
                        if (versionUpgradeFunction == null)
                        {
                            return DeSerializationStatus.Exception;
                        }                         
                        data = versionUpgradeFunction(dataMemoryStream, v, modelAttribute.Version);
                    }
                    else
                    {
                        data = (T)serializer.DeserializeWithLengthPrefix(dataMemoryStream, null, typeof(T), PrefixStyle.Base128, 0);
                    }
                }
                finally
                {
                    dataMemoryStream?.Close();
                }
                // A null model, whether from the serializer or from the upgrade callback, is
                // reported as failure.
                return data == null ? DeSerializationStatus.Exception : DeSerializationStatus.Success;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception during Deserialize Profile: " + e.Message );
            return DeSerializationStatus.Exception;
        }
        finally
        {
            // The using block has already disposed this stream, and it may have been closed
            // through dataMemoryStream; closing a MemoryStream again has no effect.
            memoryStream?.Close();
        }
    }
}
