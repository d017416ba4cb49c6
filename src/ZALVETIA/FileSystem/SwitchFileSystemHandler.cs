/*
 * Exposes a save-data mount root as UserSpecificPath, but every operation still reports
 * NotImplemented. Write, read, delete, create and the lifecycle calls set that result directly.
 * The two existence checks go through private helpers that return false, and a false result also
 * maps to NotImplemented.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public class SwitchFileSystemHandler : FileSystemImplementationBase
	{
		private const string mountName = "saveData";
		/// <summary>
		/// The field is static and not readonly, so one root value is shared by all instances of
		/// the handler.
		/// </summary>
		private static string saveDataPath = "saveData:/";

		public override string UserSpecificPath { get { return saveDataPath; } }

		public override void Initialize(Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public override void DeInitialize(Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public override void WriteAllBytes(string fileName, byte[] bytes, Response container)
		{
			container.Result = CallResult.NotImplemented;

		}

		public override void ReadAllBytes(string fileName, Response_Data container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public override void DeleteFile(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public override void FileExists(string fileName, Response container)
		{
			// Result is Success only when _Exists returns true; a false result is reported as
			// NotImplemented, not as a missing file.
			container.Result = (_Exists(fileName) ? CallResult.Success : CallResult.NotImplemented);
		}

		private bool _Exists(string path)
		{
			return false;
		}

		public override void DirectoryCreate(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public override void DirectoryExists(string path, Response container)
		{
			// Follows the same mapping as FileExists, so while _DirectoryExists returns false this
			// always yields NotImplemented.
			container.Result = _DirectoryExists(path) ? CallResult.Success : CallResult.NotImplemented;
		}

		private bool _DirectoryExists(string path)
		{
			return false;
		}

		public override void DirectoryDelete(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}
	}
}
