/*
 * Exposes a singleton cloud-storage facade that reports itself unavailable. FileSystemIsAvailable
 * is false, WriteAllBytes and Exists return false, ReadAllBytes completes with Error, and
 * Initialize, DeInitialize and Delete do nothing. iCloudFileSystemHandler checks
 * FileSystemIsAvailable before its cloud writes in WriteAllBytes and its cloud deletes in
 * DeleteFile.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public class Prime31ICloud : SingletonMonoBehaviour<Prime31ICloud>
	{
        private float secondsToWaitForCloudStorage = 2f;
        public event Action<bool> FileSystemAvailabilityChanged;
        bool? isFileSystemAvailable;
        bool wasFileSystemAvailable;
        bool isInitialized;
        public string icloudContainerPath { get; private set; }

		public bool FileSystemIsAvailable => false;

		private void MakeSureiCloudManagerIsInitialized()
		{
		}
		
		public async Task Initialize()
		{

		}

		public void DeInitialize()
		{
			
		}

		public bool WriteAllBytes(string filename, byte[] bytes)
		{
			return false;
		}

		public async void ReadAllBytes(string filename, Response_Data response)
		{
			response.Result = CallResult.Error;
		}

		public void Delete(string filename)
		{
		}

		public bool Exists(string filename)
		{
			return false;
		}
	}
}
