/*
 * Declares the abstract ScriptableObject base shared by the file-system backends, plus one backend
 * that rejects every call. Each operation reports its outcome by setting Result on a Response
 * passed in by the caller, and reads also fill Data, instead of returning values. Callers
 * therefore inspect the Response after the call.
 */
namespace ZALVETIA.FileSystem
{
	public abstract class FileSystemImplementationBase : UnityEngine.ScriptableObject, IFileSystemImplementation
	{
		/// <summary>
		/// Root that relative file names are joined to by the concrete backends shown.
		/// </summary>
		public abstract string UserSpecificPath { get; }
		public abstract void DeInitialize(ZALVETIA.Essentials.Response response);
		public abstract void DeleteFile(string filePath, ZALVETIA.Essentials.Response reponse);
		public abstract void DirectoryCreate(string path, ZALVETIA.Essentials.Response response);
		public abstract void DirectoryDelete(string path, ZALVETIA.Essentials.Response response);
		public abstract void DirectoryExists(string path, ZALVETIA.Essentials.Response response);
		public abstract void FileExists(string filePath, ZALVETIA.Essentials.Response response);
		public abstract void Initialize(ZALVETIA.Essentials.Response response);
		public abstract void ReadAllBytes(string filePath, ZALVETIA.Essentials.Response_Data reponse);
		public abstract void WriteAllBytes(string filePath, byte[] bytes, ZALVETIA.Essentials.Response reponse);
	}

	/// <summary>
	/// Every operation sets CallResult.Error and touches no storage, and the user path is the fixed
	/// string "Root". Selecting this backend therefore makes all file calls fail.
	/// </summary>
	public class GDKFileSystemHandler : FileSystemImplementationBase
	{
		public override string UserSpecificPath { get { return "Root"; }}
		
		/// <summary>
		/// Initialization also reports Error, so a caller checking the initialize result sees
		/// failure before any file call.
		/// </summary>
		public override void Initialize(ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DeInitialize(ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DirectoryCreate(string path, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DirectoryDelete(string path, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DirectoryExists(string path, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void FileExists(string filePath, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void DeleteFile(string filePath, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void ReadAllBytes(string filePath, ZALVETIA.Essentials.Response_Data response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}

		public override void WriteAllBytes(string filePath, byte[] bytes, ZALVETIA.Essentials.Response response)
		{
			response.Result = ZALVETIA.Essentials.CallResult.Error;
		}
    }
}
