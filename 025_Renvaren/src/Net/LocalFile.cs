/*
 * Each helper forwards to a single store obtained once, when the class is first used, so every
 * call works on the same set of files.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace Renvaren.Net
{
	/// <summary>
	/// Thin wrappers over the per-user isolated storage of the assembly; every path is relative to that store.
	/// </summary>
	internal class LocalFile
	{
		public static bool FileExists(string path)
		{
			return _FileStore.FileExists(path);
		}

		public static bool DirectoryExists(string path)
		{
			return _FileStore.DirectoryExists(path);
		}

		public static void CreateDirectory(string path)
		{
			_FileStore.CreateDirectory(path);
		}

		/// <summary>
		/// The mask is joined to the directory to form a search pattern, e.g. "maps" and "*.png"
		/// give "maps\*.png"; the names come back without the directory part.
		/// </summary>
		public static string[] GetFileNames(string dirPath, string mask)
		{
			return _FileStore.GetFileNames(Path.Combine(dirPath, mask));
		}

		public static string[] GetDirectoryNames(string dirPath, string mask)
		{
			return _FileStore.GetDirectoryNames(Path.Combine(dirPath, mask));
		}

		public static FileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return _FileStore.OpenFile(path, mode, access, share);
		}

		static IsolatedStorageFile _FileStore = IsolatedStorageFile.GetUserStoreForAssembly();
	}
}
