/*
 * Pairs a save's raw bytes with an optional Tail and converts between that pair and the stored
 * form, where the serialized tail follows the content. GetContentWithTailOrWithout is the tolerant
 * entry point: a file without the tail marker, or whose tail fails to parse, comes back with its
 * whole bytes as content and tail left null.
 */
using System;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;

namespace ZALVETIA.FileSystem
{
	public class ContentWithTail
	{
		public byte[] content;
		public Tail tail;

		/// <summary>
		/// The getter needs a tail and allocates a new buffer on each call. The setter expects at
		/// least Tail.tailSize bytes: for example, 1000 bytes give 724 bytes of content and a tail
		/// read from the last 276.
		/// </summary>
		public byte[] contentWithTail
		{
			get
			{
				if (tail == null)
				{
					throw new InvalidOperationException();
				}

				var contentWithTailInMemory = new byte[content.Length + Tail.tailSize];
				Array.Copy(content, contentWithTailInMemory, content.Length);
				Tail.Serialize(tail, contentWithTailInMemory, content.Length);
				return contentWithTailInMemory;
			}
			set
			{
				int contentLength = value.Length - Tail.tailSize;
				content = new byte[contentLength];
				Array.Copy(value, content, contentLength);
				tail = Tail.Deserialize(value, contentLength);
			}
		}

		/// <summary>
		/// If the input doesn't contain tail information, it may be the first time it was synced.
		/// The tail data is generated in memory and to avoid complexity it is added locally only after a successful synchronization.
		/// </summary>
		public static ContentWithTail GetContentWithTailOrWithout(byte[] file)
		{
			if (file == null)
			{
				file = new byte[0];
			}

			if (!Tail.HasTail(file))
			{
				iCloudFileSystemHandler.Log("Could not find tail");
				return new ContentWithTail() {content = file, tail = null};
			}

			try
			{
				return new ContentWithTail() {contentWithTail = file};
			}
			catch
			{
				iCloudFileSystemHandler.Log("Could not parse tail");
				return new ContentWithTail() {content = file, tail = null};
			}
		}

		public override string ToString()
		{
			if (tail == null)
			{
				return "? ? ? " + content.Length + " bytes";
			}

			return tail.deviceName + " " + tail.timestamp.ToSortableStringFast() + " " + tail.contentChecksum + "  " +
			       content.Length + " bytes";
		}

		/// <summary>
		/// Builds a fresh tail for the current content, using its checksum, the current UTC time
		/// and this device's name.
		/// </summary>
		public void SetLocalTail()
		{
			tail = new Tail()
			{
				contentChecksum = Adler32.ComputeChecksum(content),
				timestamp = DateTime.UtcNow,
				deviceName = Tail.GetDeviceName()
			};
		}

		/// <summary>
		/// Keeps contentChecksum as it is and requires tail to be set already.
		/// </summary>
		public void UpdateTailToLocal()
		{
			tail.timestamp = DateTime.UtcNow;
			tail.deviceName = Tail.GetDeviceName();
		}
	}
}
