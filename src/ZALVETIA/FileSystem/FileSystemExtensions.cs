/*
 * Provides file copy and move helpers that report the outcome as a CallResult. Copy goes through
 * the FileSystem read and write calls. Move first tries a direct System.IO move and falls back to
 * copy-then-delete, restoring any set-aside destination if that also fails.
 */
using System.Threading.Tasks;
using IO = System.IO;

namespace ZALVETIA.FileSystem
{
	public static class FileSystemExtensions
	{
		/// <summary>
		/// Loads the whole source into memory before writing, so a failed read leaves the
		/// destination untouched.
		/// </summary>
		public static async Task<ZALVETIA.Essentials.CallResult> CopyFileAsync(string source, string destination)
		{
			ZALVETIA.Essentials.Response_Data response = await FileSystem.ReadAllBytes(source);
			if (response.Result == ZALVETIA.Essentials.CallResult.Error)
			{
				return ZALVETIA.Essentials.CallResult.Error;
			}
			ZALVETIA.Essentials.CallResult writeResult = await FileSystem.WriteAllBytes(destination, response.Data, false);
			if (writeResult == ZALVETIA.Essentials.CallResult.Error)
			{
				return ZALVETIA.Essentials.CallResult.Error;
			}
			return ZALVETIA.Essentials.CallResult.Success;
		}

		/// <summary>
		/// The destination is set aside first because File.Move throws when the target exists, and
		/// is put back if nothing replaces it. If Move throws, the code copies then deletes the
		/// source instead.
		/// </summary>
		public static async Task<ZALVETIA.Essentials.CallResult> MoveFileAsync(string source, string destination)
		{
			string backup = null;
			try
			{
				if (IO.File.Exists(destination))
				{
					// A new GUID in "N" format (32 hex digits) makes the temporary name unlikely
					// to match an existing file.
					string temp = destination + "." + System.Guid.NewGuid().ToString("N") + ".tmp";
					IO.File.Move(destination, temp);
					backup = temp;
				}
				IO.File.Move(source, destination);
				if (backup != null)
				{
					await FileSystem.DeleteFile(backup);
				}
				return ZALVETIA.Essentials.CallResult.Success;
			}
			catch (System.Exception exception)
			{
				UnityEngine.Debug.LogErrorFormat("[FileSystemExtensions]: Error moving file. Using Read-Write approach. {0}", exception);
			}

			if (await CopyFileAsync(source, destination) == ZALVETIA.Essentials.CallResult.Success)
			{
				if (backup != null)
				{
					await FileSystem.DeleteFile(backup);
				}
				return await FileSystem.DeleteFile(source);
			}

			// Reached only when the copy failed: the destination is cleared and the original is
			// put back under its name.
			if (backup != null)
			{
				await FileSystem.DeleteFile(destination);
				IO.File.Move(backup, destination);
			}

			return ZALVETIA.Essentials.CallResult.Error;
		}
	}
}
