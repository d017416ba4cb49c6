/*
 * Keeps, per file name, a PlayerPrefs string of entries that identify save versions already
 * recorded on this device. Each entry is the decimal form of Adler32.ComputeChecksum over the
 * tail's binary timestamp, with the tail's content checksum as second argument, followed by '|'.
 * ContainsChecksum and UpdateChecksum derive the entry the same way, so an entry depends on
 * timestamp and content checksum together.
 */
using System;
using System.Globalization;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using ZALVETIA.FileSystem;

namespace ZALVETIA.FileSystem
{
	public static class CloudHistory
	{
		const char terminator = '|';
		private const int maximumCount = 20;
		
		static string GetPlayerPrefsKey(string fileName)
		{
			return "CHK_"+fileName;
		}
		
		public static bool ContainsChecksum(string fileName, Tail tail)
		{
			uint checksum = Adler32.ComputeChecksum(BitConverter.GetBytes(tail.timestamp.ToBinary()), tail.contentChecksum);
			string cloudChecksumHistory = PlayerPrefs.GetString(GetPlayerPrefsKey(fileName), "");
			string checksumString =
				checksum.ToString("d", CultureInfo.InvariantCulture) + terminator;
			return Contains(cloudChecksumHistory, checksumString);
		}

		/// <summary>
		/// Adds the tail's entry to the file's history unless it is there already, keeping the
		/// newest maximumCount entries.
		/// </summary>
		public static void UpdateChecksum(string fileName, Tail tail)
		{
			uint checksum = Adler32.ComputeChecksum(BitConverter.GetBytes(tail.timestamp.ToBinary()), tail.contentChecksum);
			string cloudChecksumHistory = PlayerPrefs.GetString(GetPlayerPrefsKey(fileName), "");
			string checksumString =
				checksum.ToString("d", CultureInfo.InvariantCulture) + terminator;
			if (Contains(cloudChecksumHistory, checksumString))
			{
				return;
			}
			cloudChecksumHistory += checksumString;
			string[] entries = cloudChecksumHistory.Split(new[] { terminator }, StringSplitOptions.RemoveEmptyEntries);
			if (entries.Length > maximumCount)
			{
				// Example: with 21 entries after appending, Join starts at index 1 and takes 20,
				// dropping the oldest, and the trailing '|' restores the entry format.
				cloudChecksumHistory = string.Join(terminator.ToString(), entries, entries.Length - maximumCount, maximumCount) + terminator;
			}
			PlayerPrefs.SetString(GetPlayerPrefsKey(fileName), cloudChecksumHistory);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Accepts a match only at the start of the string or right after '|'. So "23|" is not
		/// found inside "123|45|": the hit at index 1 follows '1', the search resumes at index 4
		/// and finds nothing. An empty history skips the loop and returns false.
		/// </summary>
		private static bool Contains(string contentTimeStampChecksumsString, string entryWithTerminator)
		{
			int index = 0;
			while (index >= 0 && index < contentTimeStampChecksumsString.Length)
            {
				int matchIndex = contentTimeStampChecksumsString.IndexOf(entryWithTerminator, index, StringComparison.InvariantCulture);
				if (matchIndex == -1) 
				{
					return false;
				}
				if (matchIndex == 0 || contentTimeStampChecksumsString[matchIndex-1] == terminator)
                {
					// if matchIndex= result of index then its start of string or preceded by previous delimiter
					return true;
				}
				index = matchIndex + entryWithTerminator.Length;
            }
			
			return false;
		}
		
		private static bool IsTerminator(char c)
		{
			return c == terminator;
		}
	}
}
