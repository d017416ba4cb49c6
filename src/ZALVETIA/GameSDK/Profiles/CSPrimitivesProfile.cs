/*
 * Holds two SerializedPrimitives stores, global and per-game, and converts them to and from one
 * byte array. Each store is encoded as a protobuf message with
 * Config_GameSDK.DataProfileSerializer. The two results are written into a UnitySerializer in
 * order, global then game. Deserialize reads in the same order and replaces a null or undecodable
 * part with an empty store, so both properties are non-null afterwards. ClearData resets only the
 * game store and keeps the global one.
 */
using DataProfile.ProtoBufModel;

namespace ZALVETIA.GameSDK.Profiles
{
	public class CSPrimitivesProfile : AProfileDataHandler
	{
		public override string ProfileDataHandlerId => "Primitives";

		public SerializedPrimitives GlobalPrimitives { get; private set; }
		public SerializedPrimitives GamePrimitives { get; private set; }

		/// <summary>
		/// Serialize reuses this serializer after clearing it; Deserialize replaces it with one
		/// wrapping the incoming data.
		/// </summary>
		private UnitySerializer serializer = new UnitySerializer();



		public override void ClearData()
		{
			GamePrimitives = new SerializedPrimitives();
		}

		public override void CreateInitialProfile()
		{
			GlobalPrimitives = new SerializedPrimitives();
			GamePrimitives = new SerializedPrimitives();
		}

		public override void Deserialize(byte[] data)
		{
			serializer = new UnitySerializer(data);
			// The read order must match the write order in Serialize.
			byte[] deserializedGlobalPrimitives = UnitySerializer.DeserializeByteArray(serializer);
			byte[] deserializedGamePrimitives = UnitySerializer.DeserializeByteArray(serializer);

			if(deserializedGlobalPrimitives == null)
			{
				GlobalPrimitives = new SerializedPrimitives();
			}
			else
			{
				var status = ProtoBufModelsSerializer.Deserialize<SerializedPrimitives>(Config_GameSDK.DataProfileSerializer, deserializedGlobalPrimitives, out var primitives, out _);
				// A failed decode is logged and replaced by an empty store rather than thrown, and
				// the other store is still loaded.
				if(status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
				{
					CSDebug.LogError($"Error deserializing globalPrimitives! (Creating default)\n{status}");
					GlobalPrimitives = new SerializedPrimitives();
				}
				else
				{
					GlobalPrimitives = primitives;
				}
			}

			if(deserializedGamePrimitives == null)
			{
				GamePrimitives = new SerializedPrimitives();
				return;
			}
			else
			{
				var status = ProtoBufModelsSerializer.Deserialize<SerializedPrimitives>(Config_GameSDK.DataProfileSerializer, deserializedGamePrimitives, out var primitives, out _);
				if(status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
				{
					CSDebug.LogError($"Error deserializing gamePrimitives! (Creating default)\n{status}");
					GamePrimitives = new SerializedPrimitives();
				}
				else
				{
					GamePrimitives = primitives;
				}
			}
		}

		public override byte[] Serialize()
		{
			var status = ProtoBufModelsSerializer.Serialize(Config_GameSDK.DataProfileSerializer, GlobalPrimitives, null, false, out var globalBytes);
			if(status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				UnityEngine.Debug.LogError($"[RewardProfile] Error serializing GlobalPrimitives!\n{status}");
				// A failed part is written as null. Deserialize turns a null part into an empty
				// store, so only that store is lost.
				globalBytes = null;
			}

			status = ProtoBufModelsSerializer.Serialize(Config_GameSDK.DataProfileSerializer, GamePrimitives, null, false, out var gameBytes);
			if(status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				UnityEngine.Debug.LogError($"[RewardProfile] Error serializing serializedRewards!\n{status}");
				gameBytes = null;
			}



			serializer.Clear();
			UnitySerializer.Serialize(serializer, globalBytes);
			UnitySerializer.Serialize(serializer, gameBytes);
			return serializer.ByteArray;
		}
	}
}
