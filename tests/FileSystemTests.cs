/*
 * Drives the FileSystem component end to end under a temporary data folder. An asynchronous write
 * is checked directly on disk, then the synchronous existence and read calls are checked. A move
 * that fails must leave its target intact. A delete through a callback is expected to make both
 * synchronous checks report an error afterwards.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.FileSystem;

namespace Tests
{
    public class FileSystemTests : TestBase
    {
        [Fact] // J18
        public void WriteExistsReadAndDeleteAFileOnDisk()
        {
            // The persistent data path points at a temp folder, so the relative path
            // saves/slot.dat resolves under it, as the direct disk read below checks.
            UnityHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "TelroDexFileSystemTests"));
            var go = Root("FileSystem");
            // The handler object is passed for the field named implementation before the root is
            // activated.
            Add<FileSystem>(go, "implementation", ScriptableObject.CreateInstance<MonoFileSystemHandler>());
            go.SetActive(true);
            var bytes = new byte[] { 1, 2, 3, 4 };

            var write = FileSystem.WriteAllBytes("saves/slot.dat", bytes, true);
            // The write returns an object with IsCompleted and Result, and the host is pumped
            // until it completes or the limit of 10 passed to RunUntil runs out.
            Assert.True(UnityHost.RunUntil(() => write.IsCompleted, 10));
            Assert.Equal(CallResult.Success, write.Result);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "saves", "slot.dat")));

            Assert.Equal(CallResult.Success, FileSystem.ExistsSync("saves/slot.dat"));
            Assert.Equal(CallResult.Success, FileSystem.ReadAllBytesSync("saves/slot.dat", out byte[] read));
            Assert.Equal(bytes, read);

            // A move onto the file that fails (its source is missing) leaves the file as it was.
            string folder = Path.Combine(Application.persistentDataPath, "saves");
            // Unlike the other calls, the move takes full paths inside the data folder rather than
            // paths relative to it.
            var move = FileSystemExtensions.MoveFileAsync(Path.Combine(folder, "missing.dat"), Path.Combine(folder, "slot.dat"));
            Assert.True(UnityHost.RunUntil(() => move.IsCompleted, 10));
            Assert.Equal(CallResult.Error, move.Result);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "slot.dat")));

            // Null until the callback runs, so the loop below can tell when the delete has
            // finished.
            CallResult? deleted = null;
            FileSystem.DeleteFile("saves/slot.dat", result => deleted = result);
            Assert.True(UnityHost.RunUntil(() => deleted != null, 10));
            Assert.Equal(CallResult.Success, deleted);
            Assert.Equal(CallResult.Error, FileSystem.ExistsSync("saves/slot.dat"));
            Assert.Equal(CallResult.Error, FileSystem.ReadAllBytesSync("saves/slot.dat", out read));
        }
    }
}
