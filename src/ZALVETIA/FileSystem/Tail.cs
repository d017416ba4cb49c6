/*
 * Defines the fixed-size metadata block appended to synced save files and its binary layout: an
 * 8-byte marker, a 4-byte content checksum, an 8-byte timestamp from DateTime.ToBinary, and the
 * device name in 64 UTF-32 slots, 276 bytes in total. HasTail detects the block by the marker
 * alone, Serialize writes it at a given offset and Deserialize reads it back.
 */
using System;
using System.Text;
using UnityEngine;

namespace ZALVETIA.FileSystem
{
	public class Tail
	{
		private static readonly byte[] header = new byte[]
			{0xDE, 0xAD, 0xBE, 0xEF, 0xDE, 0xAD, 0xC0, 0xDE};

		private const int headerSize = 8;
		private const int checksumSize = 4;
		private const int timestampSize = 8;
		private const int maximumDeviceNameLength = 64;
		private const int deviceNameSize = maximumDeviceNameLength * 4; //storing each character as UTF-32
		public const int tailSize = headerSize + checksumSize + timestampSize + deviceNameSize;

		/// <summary>
		/// Little-endian, with no byte-order mark and no exception on invalid data, so each code
		/// point takes four bytes and no mark shifts the field layout.
		/// </summary>
		private static readonly UTF32Encoding littleEndianUtf32Encoding = new UTF32Encoding(false, false, false);
		
		string _deviceName;
			
		public string deviceName
        {
			get => _deviceName;
			set {
				if (value == _deviceName) return;
				// Truncating to 64 characters keeps the encoded name within the 256-byte field.
				_deviceName = value.Substring(0, Mathf.Min(value.Length, maximumDeviceNameLength));
			}
		}

		public uint contentChecksum;
		public DateTime timestamp;


		public static bool HasTail(byte[] bytes)
		{
			if (bytes == null || bytes.Length < tailSize)
			{
				return false;
			}

			int tailIndex = bytes.Length - tailSize;
			for (int i = 0; i < Tail.header.Length; ++i)
			{
				if (bytes[tailIndex + i] != Tail.header[i])
				{
					return false;
				}
			}

			return true;
		}

		public static Tail Deserialize(byte[] bytes, int startIndex)
		{
			Tail tailData = new Tail();
			int index = startIndex + headerSize;
			tailData.contentChecksum = BitConverter.ToUInt32(bytes, index);
			index += checksumSize;
			tailData.timestamp = DateTime.FromBinary(BitConverter.ToInt64(bytes, index));
			index += timestampSize;
			// Unused slots are zero bytes after Serialize. They decode as '\0' and are trimmed
			// off.
			tailData.deviceName = littleEndianUtf32Encoding.GetString(bytes, index, deviceNameSize).TrimEnd('\0');

			return tailData;
		}

		public static void Serialize(Tail tail, byte[] buffer, int startIndex)
		{
			int index = startIndex;
			Array.Copy(header, 0, buffer, index, headerSize);
			index += headerSize;
			Array.Copy(BitConverter.GetBytes(tail.contentChecksum), 0, buffer, index, checksumSize);
			index += checksumSize;
			Array.Copy(BitConverter.GetBytes(tail.timestamp.ToBinary()), 0, buffer, index, timestampSize);
			index += timestampSize;
			byte[] deviceNameChars = new byte[deviceNameSize];
			littleEndianUtf32Encoding.GetBytes(tail.deviceName, 0, tail.deviceName.Length, deviceNameChars, 0);
			Array.Copy(deviceNameChars, 0, buffer, index, deviceNameSize);
		}

		public static string GetDeviceName()
		{
			return SystemInfo.deviceName;
		}
	}
}
