/*
 * Reads and writes the profile bytes through the FileSystem layer under one fixed filename. Read
 * logs an error result but still returns whatever data that result carries. Write chooses the
 * awaited or synchronous file call by the async flag, which is false here, so the synchronous
 * branch runs.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using ZALVETIA.FileSystem;
using System;
using System.Threading.Tasks;
using UnityEngine;

public static class ProfileStorage
{
    public static string serializedProfileFilename = "Profile.dat";

	public static readonly bool async = false;

    public static async Task<bool> DoesProfileExist()
    {
        return (await FileSystem.Exists(serializedProfileFilename)) == CallResult.Success;
    }

	public static async Task<byte[]> Read()
	{
		CSDebug.Log("Reading profile");
		var data = await FileSystem.ReadAllBytes(serializedProfileFilename);
        if (data.Result == CallResult.Error)
        {
            CSDebug.LogError("Error reading profile: " + serializedProfileFilename);
        }
        return data.Data;
	}

	/// <summary>
	/// async void, so callers cannot await this method. Completion is signalled only through
	/// onDone, which runs after success, after an error result and after a swallowed exception
	/// alike.
	/// </summary>
	public static async void Write(byte[] bytes, Action onDone)
	{
        try
        {
            CallResult callResult;
            if (async)
            {
                callResult = await FileSystem.WriteAllBytes(serializedProfileFilename, bytes);
            }
            else
            {
                callResult = FileSystem.WriteAllBytesSync(serializedProfileFilename, bytes);
            }
            if (callResult == CallResult.Error)
            {
                CSDebug.LogError("Error writing profile!");
            }
            else
            {
                CSDebug.Log("Writing profile complete");
            }




        }
        catch
        {

        }
        onDone?.Invoke();
	}
}
