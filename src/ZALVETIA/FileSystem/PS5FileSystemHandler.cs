/*
 * Stubs every file-system operation for this platform. Each override writes NotImplemented into
 * the container's Result without reading its path or byte arguments, and UserSpecificPath is an
 * empty string.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public class PS5FileSystemHandler : FileSystemImplementationBase
	{
		/// <summary>
		/// Returns an empty string rather than null.
		/// </summary>
		public override string UserSpecificPath { get { return ""; } }

		/// <summary>
		/// DeInitialize likewise only reports NotImplemented, so the two lifecycle calls can be
		/// made in either order.
		/// </summary>
		public override void Initialize(Response container)
		{
			container.Result = CallResult.NotImplemented;

		}

		public override void DeInitialize(Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		/// <summary>
		/// With no await inside, this async void method completes synchronously, and the caller
		/// sees Result set as soon as it returns.
		/// </summary>
		public async override void ReadAllBytes(string filePath, Response_Data container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public async override void WriteAllBytes(string filePath, byte[] bytes, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public async override void FileExists(string filePath, Response container)
		{
			container.Result = CallResult.NotImplemented;

		}
		public async override void DeleteFile(string filePath, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public async override void DirectoryExists(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public async override void DirectoryCreate(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}

		public async override void DirectoryDelete(string path, Response container)
		{
			container.Result = CallResult.NotImplemented;
		}
	}
}
