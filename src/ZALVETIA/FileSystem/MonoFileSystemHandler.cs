/*
 * Serves file calls with System.IO under Unity's persistentDataPath, optionally scoped to a
 * per-user subfolder. Initialize picks the subfolder from a ready user context and migrates loose
 * .dat files into it. Every other call resolves relative paths through RootPath against
 * UserSpecificPath. DeInitialize clears the subfolder, so paths fall back to the data root.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public class MonoFileSystemHandler : FileSystemImplementationBase
	{
		/// <summary>
		/// When false, Initialize leaves paths at the data root and skips migration.
		/// </summary>
		[UnityEngine.SerializeField]
		private bool useUserSpecifiPathIfAvailable = true;
		private string _userSpecificPath = "";
		/// <summary>
		/// Before Initialize or after DeInitialize this yields persistentDataPath plus "/". After
		/// Initialize for a user with id 42, it is persistentDataPath plus "/42/".
		/// </summary>
		public override string UserSpecificPath { get { return UnityEngine.Application.persistentDataPath + '/' + _userSpecificPath; } }

		public override void Initialize(ZALVETIA.Essentials.Response container)
		{
			if (useUserSpecifiPathIfAvailable  &&
			    ZALVETIA.UserHandling.UserContext.DoesSingletonInstanceExist(false) &&
			    ZALVETIA.UserHandling.UserContext.instance.State == ZALVETIA.Essentials.SystemState.Ready)
			{
				if (FileSystem.DebugLog)
				{
					CSDebug.Log("Setting userSpecificPath to " + ZALVETIA.UserHandling.UserContext.instance.CurrentUser.UserId.Quoted());
				}
				_userSpecificPath = ZALVETIA.UserHandling.UserContext.instance.CurrentUser.UserId + '/';
				if (!System.IO.Directory.Exists(UserSpecificPath))
				{
					System.IO.Directory.CreateDirectory(UserSpecificPath);
				}
				// Only top-level .dat files in the data root are considered. Each is copied rather
				// than moved, and a file already in the user folder is kept, so migration never
				// overwrites user data and can run on every Initialize.
				string[] files = System.IO.Directory.GetFiles(UnityEngine.Application.persistentDataPath + '/', "*.dat");
				for (int i = 0; i < files.Length; ++i)
				{
					string absoluteFile = files[i];
					string fileName = System.IO.Path.GetFileName(absoluteFile);
					string absoluteFileUserSpecific = System.IO.Path.Combine(UserSpecificPath, fileName);
					if (!System.IO.File.Exists(absoluteFileUserSpecific))
					{
						if (FileSystem.DebugLog)
						{
							CSDebug.Log("Found file to migrate to userSpecificPath: " + fileName.Quoted());
						}
						System.IO.File.Copy(absoluteFile, absoluteFileUserSpecific);
					}
				}
			}
			// Success is reported even when no user is ready and the data root stays in use.
			container.Result = ZALVETIA.Essentials.CallResult.Success;
		}

		public override void DeInitialize(ZALVETIA.Essentials.Response container)
		{
			_userSpecificPath = "";
			container.Result = ZALVETIA.Essentials.CallResult.Success;
		}

		/// <summary>
		/// UserSpecificPath always ends with '/', so plain concatenation works: "saves/a.dat"
		/// becomes the user folder plus "saves/a.dat". Rooted paths bypass the user folder
		/// entirely.
		/// </summary>
		private string RootPath(string path)
		{
			if (!System.IO.Path.IsPathRooted(path))
			{
				return UserSpecificPath+path;
			}
			else
			{
				return path;
			}
		}

		public override void WriteAllBytes(string fileName, byte[] bytes, Essentials.Response container)
		{
			fileName = RootPath(fileName);
			string directory = System.IO.Path.GetDirectoryName(fileName);
			if (!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
			System.IO.File.WriteAllBytes(RootPath(fileName), bytes);
			container.Result = ZALVETIA.Essentials.CallResult.Success;
		}

		/// <summary>
		/// Read failures are caught, logged and reported as Error. WriteAllBytes, DeleteFile and
		/// DirectoryDelete let IO exceptions reach the caller.
		/// </summary>
		public override void ReadAllBytes(string fileName, ZALVETIA.Essentials.Response_Data container)
		{
			try
			{
				container.Data = System.IO.File.ReadAllBytes(RootPath(fileName));
				container.Result = ZALVETIA.Essentials.CallResult.Success;
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError($"[MonoFileSystemHandler]: {e}");
				container.Result = ZALVETIA.Essentials.CallResult.Error;
			}
		}

		public override void DeleteFile(string fileName, ZALVETIA.Essentials.Response container)
		{
			System.IO.File.Delete(RootPath(fileName));
			container.Result = ZALVETIA.Essentials.CallResult.Success;
		}

		/// <summary>
		/// Error here means only that the file was not found.
		/// </summary>
		public override void FileExists(string path, Essentials.Response container)
		{
			container.Result = System.IO.File.Exists(RootPath(path)) ? ZALVETIA.Essentials.CallResult.Success : ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DirectoryCreate(string path, ZALVETIA.Essentials.Response container)
		{
			path = RootPath(path);
			try
			{
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
				container.Result = ZALVETIA.Essentials.CallResult.Success;
			}
			catch (System.Exception)
			{
				container.Result = ZALVETIA.Essentials.CallResult.Error;
			}
		}

		public override void DirectoryExists(string path, ZALVETIA.Essentials.Response container)
		{
			path = RootPath(path);
			container.Result = System.IO.Directory.Exists(path) ? ZALVETIA.Essentials.CallResult.Success : ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DirectoryDelete(string path, ZALVETIA.Essentials.Response container)
		{
			path = RootPath(path);
			System.IO.Directory.Delete(path, true);
			container.Result = ZALVETIA.Essentials.CallResult.Success;
		}
	}
}
