/*
 * Declares the file-system operations each platform handler supplies. Every call returns void and
 * reports its outcome through the Response passed in, and ReadAllBytes takes a Response_Data
 * instead.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public interface IFileSystemImplementation
	{
		void Initialize(Response response);
		void DeInitialize(Response response);

		void WriteAllBytes(string filePath, byte[] bytes, Response response);
		void ReadAllBytes(string filePath, Response_Data response);

		void DeleteFile(string filePath, Response response);
		void FileExists(string filePath, Response response);

		void DirectoryCreate(string path, Response response);
		void DirectoryExists(string path, Response response);
		void DirectoryDelete(string path, Response response);

		/// <summary>
		/// The handlers below return either an empty string or a mount-prefixed root here.
		/// </summary>
		string UserSpecificPath { get; }
	}
}
