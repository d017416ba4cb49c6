/*
 * Stores files locally under the persistent data path and mirrors one master file and a list of
 * auxiliary files to cloud storage through Prime31ICloud, flattening relative paths into names.
 * Each write of a synced file appends a Tail holding the content checksum, UTC time and device
 * name. When the cloud becomes available, the local and cloud master tails are compared, and the
 * handler either does nothing, pushes local files up, or lets the dialog handler pick a side.
 * While that runs, syncingCloud makes most calls return Error, and CloudHistory remembers recorded
 * tails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.FileSystem;

namespace ZALVETIA.FileSystem
{
	public class iCloudFileSystemHandler : FileSystemImplementationBase
	{
		[SerializeField]
		bool enableCloud = true;

		[Tooltip("The master file get synced with the cloud and will contain version info in order to decide wether or not a conflict is generated")]
		[SerializeField]
		string masterFile;

		[Tooltip("Auxiliary files are synced in addition to the master file. They will not cause conflicts and it can not be guaranteed that all of them are coherent with the version of the master file.Conflicts between auxiliary files are solved based on the master file.")]
		public AuxiliaryFilesRegisterBase OnRegisterAuxiliaryFiles;

		[Tooltip("Trigger the conflict dialog for debugging purposes")]
		public bool triggerConflictDialogOnStart;

		[Tooltip("If disabled auxiliary files are only copied when a cloud change was detected. If enabled and there are many large auxiliary files this may lead to delays during initialisation")]
		public bool alwaysCopyAuxiliaryFilesAtInitialize;

		public abstract class AuxiliaryFilesRegisterBase : MonoBehaviour
        {
			public abstract void OnRegisterAuxiliaryFiles(List<string> list);
		}

		/// <summary>
		/// Relative paths of synced auxiliary files. They are matched after backslashes become
		/// slashes and are copied in list order.
		/// </summary>
		List<string> auxiliaryFiles = new List<string>();

		string _userSpecificPath;

		/// <summary>
		/// Computed once on first use, with backslashes turned into slashes and a trailing '/'
		/// added, so relative names can be appended directly.
		/// </summary>
		public override string UserSpecificPath
		{
			get
			{
				if (string.IsNullOrEmpty(_userSpecificPath))
				{
					_userSpecificPath = Application.persistentDataPath.Replace('\\', '/') + "/";
				}

				return _userSpecificPath;
			}
		}

		Prime31ICloud prime31ICloud;
		AiCloudDialogEventHandler dialogEventHandler;
		/// <summary>
		/// True only while the master comparison runs, and reset in a finally block. Meanwhile,
		/// writes to synced files, reads of synced files, deletes, existence checks and directory
		/// calls return Error without touching disk, so no file changes under the comparison. Reads
		/// and writes of files that are not synced still go through.
		/// </summary>
		bool syncingCloud;

		public override async void Initialize(ZALVETIA.Essentials.Response container)
		{
			Log("Initializing iCloud Filesystem");
			container.Result = CallResult.Error;
		}

		/// <summary>
		/// The Response_Data is awaited until the read completes. If Data is null,
		/// GetContentWithTailOrWithout turns it into empty content with no tail.
		/// </summary>
		async Task<ContentWithTail> ReadMasterFileFromCloud()
		{
			Response_Data response = new Response_Data();
			prime31ICloud.ReadAllBytes(GetPathWithoutDirectory(masterFile), response);
			await response;
			return ContentWithTail.GetContentWithTailOrWithout(response.Data);
		}

		/// <summary>
		/// The Unity object check fails for a missing or destroyed component. The handler is
		/// unsubscribed before shutdown, so no availability callback reaches it afterwards.
		/// </summary>
		public override void DeInitialize(ZALVETIA.Essentials.Response container)
		{
			if (prime31ICloud)
			{
				prime31ICloud.FileSystemAvailabilityChanged -= OnFileSystemAvailabilityChanged;
				prime31ICloud.DeInitialize();
			}
			container.Result = CallResult.Success;
		}

		/// <summary>
		/// Success from the dialog means take the cloud copy, and Error means keep the local one.
		/// Keeping local first records the rejected cloud tail in CloudHistory, so a later
		/// comparison against that same cloud version pushes instead of asking again. Local then
		/// gets a tail if it lacks one, is pushed together with the auxiliaries, and its tail is
		/// recorded. Taking the cloud copy rewrites local files from a fresh cloud read and
		/// restarts at the start scene, so loaded state is replaced.
		/// </summary>
		private async Task ShowDialog(ContentWithTail localMasterFile, ContentWithTail cloudMasterFile, bool isAfterInitialization)
		{
			Log("Showing dialog");
			var dialogResponse = new Response();
			dialogEventHandler.ShowDialog(localMasterFile, cloudMasterFile, dialogResponse);
			await dialogResponse;
			Log("Decision: " + (dialogResponse.Result == CallResult.Success ? "use cloud-file" : "use local-file"));
			if (dialogResponse.Result == CallResult.Error)
			{
				Log("Local → Cloud");

				if (cloudMasterFile.tail != null)
				{
					CloudHistory.UpdateChecksum(masterFile, cloudMasterFile.tail);
				}
				if (localMasterFile.tail == null) localMasterFile.SetLocalTail();
				CopyLocalToCloud(localMasterFile.contentWithTail);
				CloudHistory.UpdateChecksum(masterFile, localMasterFile.tail);
			}
			else
			{
				Log("Cloud → Local");
				await CopyCloudToLocal(cloudMasterFile, true);
				AppRestarter.Restart(0f, dialogEventHandler.StartSceneName);
			}
		}

	    /// <summary>
	    /// Files that are not synced are written as given, with no tail. A synced file gets a new
	    /// tail and has its directory created if needed. It goes to the cloud, and into
	    /// CloudHistory, only when the cloud is available, and it is always written locally with
	    /// the tail appended: 1000 bytes of content are stored as 1276.
	    /// </summary>
	    public override void WriteAllBytes(string fileName, byte[] content, Response container)
		{
			if (!DoesFileNeedCloudSyncing(fileName))
			{
				WriteToLocal(fileName, content);
				container.Result = CallResult.Success;
				return;
			}

			if (syncingCloud)
			{
				LogIgnoreBecauseOfState("WriteAllBytes");
				container.Result = CallResult.Error;
				return;
			}

			uint checksum = Adler32.ComputeChecksum(content);
			ContentWithTail contentWithTail = new ContentWithTail()
			{
				content = content,
				tail = new Tail()
				{
					contentChecksum = checksum,
					timestamp = DateTime.UtcNow,
					deviceName = Tail.GetDeviceName()
				}
			};
			LogFile("Write " + fileName + " to Cloud", contentWithTail);
			byte[] contentWithTailBuffer = contentWithTail.contentWithTail;
			string directory = Path.GetDirectoryName(GetLocalFileNameWithPath(fileName));
			if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
			if (prime31ICloud && prime31ICloud.FileSystemIsAvailable)
			{
				prime31ICloud.WriteAllBytes(GetPathWithoutDirectory(fileName), contentWithTailBuffer);
				
				CloudHistory.UpdateChecksum(fileName, contentWithTail.tail);
			}

			WriteToLocal(fileName, contentWithTailBuffer);
			container.Result = CallResult.Success;
		}

		/// <summary>
		/// The master file must match exactly, while auxiliary paths are compared after slash
		/// normalisation, so "a\b.dat" matches a registered "a/b.dat".
		/// </summary>
		bool DoesFileNeedCloudSyncing(string fileName)
		{
			if (fileName == masterFile) return true;
			if (auxiliaryFiles == null) return false;
			return auxiliaryFiles.Exists(x => GetNormedPath(fileName) == GetNormedPath(x));
		}

		private string GetLocalFileNameWithPath(string fileName)
		{
			return UserSpecificPath + fileName;
		}

		private void WriteToLocal(string fileName, byte[] contentWithTail)
		{
			File.WriteAllBytes(GetLocalFileNameWithPath(fileName), contentWithTail);
		}

		private string GetNormedPath(string path)
		{
			return path.Replace('\\', '/');
		}

		/// <summary>
		/// Example: "saves\slot1.dat" becomes "saves/slot1.dat" and then "saves__slot1.dat".
		/// </summary>
		private string GetPathWithoutDirectory(string path)
		{
			return GetNormedPath(path).Replace("/", "__");
		}

		/// <summary>
		/// Auxiliary files are read from local disk and sent as stored. Any that do not exist
		/// locally are skipped.
		/// </summary>
		void CopyLocalToCloud(byte[] masterContentWithTail)
		{
			WriteToCloudAndLocal(masterFile, masterContentWithTail);
			for (int i = 0; i < auxiliaryFiles.Count; ++i)
			{
				CopyLocalFileToCloud(auxiliaryFiles[i]);
			}
		}

		/// <summary>
		/// In the Windows editor, nothing is copied. A cloud master without a tail gets one here
		/// and is written back to the cloud as well, so both sides carry the same tail for the next
		/// comparison. Otherwise only the local copy is replaced.
		/// </summary>
		async Task CopyCloudToLocal(ContentWithTail cloudMasterFile, bool readMasterFile)
		{
			if (Application.platform == RuntimePlatform.WindowsEditor) return;
			
			if (readMasterFile)
			{
				ContentWithTail fileFromCloud = await ReadMasterFileFromCloud();
				if (fileFromCloud.content == null)
				{
					Debug.LogWarning("Could not read master file again from cloud, will take existing one.");
				}
				else
				{
					cloudMasterFile = fileFromCloud;
				}
			}
			
			if (cloudMasterFile.tail == null)
			{
				cloudMasterFile.SetLocalTail();
				WriteToCloudAndLocal(masterFile, cloudMasterFile.contentWithTail);
			}
			else
			{
				WriteToLocal(masterFile, cloudMasterFile.contentWithTail);
			}
			
			await CopyAuxiliaryFilesCloudToLocal();
		}

		/// <summary>
		/// Copies run one after another, each awaiting its cloud read, and one file's failure does
		/// not stop the rest.
		/// </summary>
		async Task CopyAuxiliaryFilesCloudToLocal()
		{
			for (int i = 0; i < auxiliaryFiles.Count; ++i)
			{
				await CopyCloudFileToLocal(auxiliaryFiles[i]);
			}
		}

		/// <summary>
		/// A failed cloud read leaves the local file untouched, and write exceptions are logged
		/// instead of rethrown.
		/// </summary>
		async Task CopyCloudFileToLocal(string fileName)
		{
			Response_Data file = new Response_Data();
			string filenameWithoutDirectory = GetPathWithoutDirectory(fileName);
			prime31ICloud.ReadAllBytes(filenameWithoutDirectory, file);
			await file;

			try
			{
				if (file.Result != CallResult.Success)
				{
					return;
				}

				string directory = Path.GetDirectoryName(GetLocalFileNameWithPath(fileName));
				if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
				WriteToLocal(fileName, file.Data);
				Log("Copy auxiliary file from cloud to local: " + fileName);
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}

		void CopyLocalFileToCloud(string fileName)
		{
			try
			{
				string filenameWithPath = GetLocalFileNameWithPath(fileName);
				if (!File.Exists(filenameWithPath))
				{
					return;
				}

				string filenameWithoutDirectory = GetPathWithoutDirectory(fileName);

				byte[] bytes = File.ReadAllBytes(filenameWithPath);
				prime31ICloud.WriteAllBytes(filenameWithoutDirectory, bytes);
				Log("Copy auxiliary file from local to cloud: " + fileName);
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}

		private void WriteToCloudAndLocal(string filename, byte[] contentWithTail)
		{
			prime31ICloud.WriteAllBytes(GetPathWithoutDirectory(filename), contentWithTail);
			WriteToLocal(filename, contentWithTail);
		}

		/// <summary>
		/// Data is the local file as stored, so for a synced file it includes the 276-byte tail
		/// written by WriteAllBytes.
		/// </summary>
		public override void ReadAllBytes(string fileName, Response_Data container)
		{
			if (syncingCloud && DoesFileNeedCloudSyncing(fileName))
			{
				LogIgnoreBecauseOfState("ReadAllBytes");
				container.Result = CallResult.Error;
				return;
			}

			container.Data = File.ReadAllBytes(GetLocalFileNameWithPath(fileName));
			container.Result = CallResult.Success;
		}

		/// <summary>
		/// A missing local file counts as Success without contacting the cloud. Otherwise the local
		/// file is deleted first, so Error here can mean the local copy is gone while the cloud one
		/// remains. The cloud name is the flattened path relative to UserSpecificPath.
		/// </summary>
		public override void DeleteFile(string fileName, Response container)
		{
			if (syncingCloud)
			{
				LogIgnoreBecauseOfState("DeleteFile");
				container.Result = CallResult.Error;
				return;
			}
			
			string localFileName = GetLocalFileNameWithPath(fileName);
			if (!File.Exists(localFileName))
			{
				container.Result = CallResult.Success;
				return;
			}

			File.Delete(localFileName);

			if (!prime31ICloud || !prime31ICloud.FileSystemIsAvailable)
			{
				container.Result = CallResult.Error;
				return;
			}

			string fileNameWithRelativePath = GetRelativePath(localFileName);
			Debug.Log("Cloud: Deleting " + fileNameWithRelativePath.Quoted() + " " + DateTime.Now.ToString());
				
			prime31ICloud.Delete(GetPathWithoutDirectory(fileNameWithRelativePath));

			container.Result = CallResult.Success;
		}

		public override void FileExists(string fileName, Response container)
		{
            if (syncingCloud)
            {
                LogIgnoreBecauseOfState("FileExists");
				container.Result = CallResult.Error;
				return;
            }
			container.Result = File.Exists(GetLocalFileNameWithPath(fileName)) ? CallResult.Success : CallResult.Error;
		}
		
		public override void DirectoryCreate(string path, Response container)
		{
            if (syncingCloud)
            {
                LogIgnoreBecauseOfState("DirectoryCreate");
				container.Result = CallResult.Error;
				return;
			}
			string dir = GetLocalFileNameWithPath(path);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			container.Result = CallResult.Success;
		}

		public override void DirectoryExists(string path, Response container)
		{
            if (syncingCloud)
            {
                LogIgnoreBecauseOfState("DirectoryExists");
				container.Result = CallResult.Error;
				return;
            }
			container.Result = Directory.Exists(GetLocalFileNameWithPath(path)) ? CallResult.Success : CallResult.Error;
		}

		/// <summary>
		/// Every file under the directory, synced or not, gets a cloud delete by its flattened
		/// relative path before the local tree is removed recursively. A missing directory is
		/// Success.
		/// </summary>
		public override void DirectoryDelete(string path, Response container)
		{
			if (syncingCloud)
			{
				LogIgnoreBecauseOfState("DirectoryDelete");
				container.Result = CallResult.Error;
				return;
			}
			string dir = GetLocalFileNameWithPath(path);
			if (Directory.Exists(dir))
			{
				var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				foreach (var localFilePath in files)
				{
					string fileNameWithRelativePath = GetRelativePath(localFilePath);

					Log("Deleting " + fileNameWithRelativePath.Quoted() + " " + DateTime.Now.ToString());
					if (prime31ICloud) prime31ICloud.Delete(GetPathWithoutDirectory(fileNameWithRelativePath));
				}
				
				Directory.Delete(dir, true);
			}
			container.Result = CallResult.Success;
		}
		
		/// <summary>
		/// Becoming available starts a full master comparison, while losing availability only logs.
		/// </summary>
		void OnFileSystemAvailabilityChanged(bool isAvailable)
		{
			if (isAvailable)
			{
				Log("Cloud became available");
				FileSystemBecameAvailableOrContentChanged(null);
			}
			else
			{
				Log("Cloud became unavailable");
			}
		}

		/// <summary>
		/// The checks run in order. No cloud master means local is pushed. Matching checksum and
		/// timestamp means there is nothing to do. A cloud tail already in CloudHistory means this
		/// device has recorded that version, so local is pushed. Anything else, including a cloud
		/// file without a tail, goes to the dialog. Returning early while syncing keeps a second
		/// call from starting during the awaits.
		/// </summary>
		async void FileSystemBecameAvailableOrContentChanged(List<string> filesChanged)
		{
			if (syncingCloud) return;

			try
			{
				syncingCloud = true;
				byte[] localMasterFileBytes = File.ReadAllBytes(GetLocalFileNameWithPath(masterFile));
				ContentWithTail localMasterFile =
					ContentWithTail.GetContentWithTailOrWithout(localMasterFileBytes);
				LogFile("Local", localMasterFile);

				if (!prime31ICloud.Exists(GetPathWithoutDirectory(masterFile)))
				{
					if (localMasterFile.tail == null) localMasterFile.SetLocalTail();
					Log("Local → Cloud");
					CopyLocalToCloud(localMasterFile.contentWithTail);
					CloudHistory.UpdateChecksum(masterFile, localMasterFile.tail);
					return;
				}
				ContentWithTail cloudMasterFile = await ReadMasterFileFromCloud();
				LogFile("Cloud", cloudMasterFile);
				if (localMasterFile.tail != null && cloudMasterFile.tail != null)
				{
					if (localMasterFile.tail.contentChecksum == cloudMasterFile.tail.contentChecksum &&
					    localMasterFile.tail.timestamp == cloudMasterFile.tail.timestamp)
					{
						Log("Local == Cloud");
						return;
					}
				}

				if (cloudMasterFile.tail != null && CloudHistory.ContainsChecksum(masterFile, cloudMasterFile.tail))
				{
					if (localMasterFile.tail == null) localMasterFile.SetLocalTail();
					Log("Local → Cloud");
					CopyLocalToCloud(localMasterFile.contentWithTail);
					CloudHistory.UpdateChecksum(masterFile, localMasterFile.tail);
					return;
				}

				await ShowDialog(localMasterFile, cloudMasterFile, true);
			}
			finally
			{
				syncingCloud = false;
			}
		}

		/// <summary>
		/// MakeRelativeUri yields the part of absolutePath under UserSpecificPath.
		/// UnescapeDataString turns escapes such as %20 back into characters before the result is
		/// flattened into a cloud name.
		/// </summary>
		private string GetRelativePath(string absolutePath)
		{
			var folderUri = new Uri(UserSpecificPath + "/", UriKind.Absolute);
			var fileUri = new Uri(absolutePath, UriKind.Absolute);
			if (folderUri.Scheme != fileUri.Scheme) {
				throw new ArgumentException();
			}

			return  Uri.UnescapeDataString(folderUri.MakeRelativeUri(fileUri).ToString());
		}
		
		/// <summary>
		/// Static so that ContentWithTail can log through it.
		/// </summary>
		public static void Log(string s)
		{
			Debug.Log("[ICloudFileSystemHandler] " + s);
		}
		public static void LogError(string s)
		{
			Debug.LogError("[ICloudFileSystemHandler] " + s);
		}

		public void LogFile(string context, ContentWithTail contentWithTail)
		{
			Debug.Log("[ICloudFileSystemHandler] " + context + ": " + contentWithTail);
		}
		
		public void LogIgnoreBecauseOfState(string command)
		{
			Debug.Log("[ICloudFileSystemHandler] " + "ignoring " + command);
		}
	}
}
