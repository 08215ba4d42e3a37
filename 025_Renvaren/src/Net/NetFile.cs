using System;

namespace Renvaren.Net
{
    public abstract class NetFile
    {
        // Gets the parent directory object.
        public NetFile ParentDirectory { get; protected set; }

        // Name of file or directory.
        public string Name { get; protected set; }

        // Determines if the object is a directory.
        public bool IsDirectory { get; protected set; }

        // Size in bytes
        public int Size { get; protected set; }

        // Date time of last modification.
        public DateTime FileTime { get; protected set; }

        // Creation date time.
        public DateTime CreationTime { get; protected set; }

        // Size as string of format as Size.ToString(). It contains string.Empty for directories.
        public string SizeText { get { return IsDirectory ? string.Empty : Size.ToString(); } }

        // Date time as string of format as FileTime.ToString(). It contains string.Empty if time is invalid.
        public string TimeText { get { return (FileTime.Year == 1 ? string.Empty : FileTime.ToString()); } }

        // Full path to the object.
        public string FullPath
        {
            get
            {
                string path;
                // The assignment inside the condition runs only when ParentDirectory is not null,
                // because || short-circuits.
                if (ParentDirectory == null || (path = ParentDirectory.FullPath).Length == 1)
                    path = string.Empty;
                // A root whose FullPath is the single character "/" contributes nothing, so a
                // child of the root becomes "/name" rather than "//name". Example: root "/",
                // folder "docs", file "a.txt" gives "/docs/a.txt".
                return path + "/" + Name;
            }
        }

        // When implemented in derived class, starts asynchronous request to enumerate the current directory object.
        public abstract NetRequest StartEnum(NetEnumCallback asyncCallback, object asyncState = null);

        // When implemented in derived class, starts asynchronous request to delete the object.
        public abstract NetRequest Delete(NetAsyncCallback asyncCallback, object asyncState = null);

        // When implemented in derived class, starts asynchronous request to rename the object.
        public abstract NetRequest Rename(string newName, bool overwrite, NetAsyncCallback asyncCallback, object asyncState = null);

        // When implemented in derived class, starts asynchronous request to create a directory in the current directory object.
        public abstract NetRequest MakeDirectory(string name, NetAsyncCallback asyncCallback, object asyncState = null);

        // When implemented in derived class, starts asynchronous request to download the file object. 
        public abstract NetRequest Download(NetAsyncCallback asyncCallback, object asyncState = null);

        // Starts asynchronous request to download the file object in a static method.
        public static NetRequest Download(NetFile file, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            return file.Download(asyncCallback, asyncState);
        }

        // Starts asynchronous request to download the file object or a directory into a local path.
        public NetRequest Download(string localPath, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (IsDirectory)
                return new RecursiveDownloadRequest(this, localPath, asyncCallback, asyncState);

            // The local file is written from inside the download callback. Success is reported
            // only after the whole stream has been copied, and the result carries this object as
            // File.
            return Download(ar =>
            {
                string resp = string.Empty;
                if (ar.Succeeded && ar.Stream != null) // download was succesfull and we can read from stream.
                {
                    try
                    {
                        // FileMode.Create truncates an existing local file. FileShare.None keeps
                        // other readers out until the copy finishes.
                        using (var localStream = LocalFile.OpenFile(localPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) // file is created or overwritten in write mode and without sharing (no one can read while we are downloading)
                        {
                            byte[] block = new byte[8192];
                            int read;
                            while ((read = ar.Stream.Read(block, 0, block.Length)) > 0)
                                localStream.Write(block, 0, read);
                        }

                        // we finished succesfully, report the downloaded file object
                        ar.File = this;
                        if (asyncCallback != null)
                            asyncCallback(ar);
                        return;
                    }
                    catch (Exception e) // we have to handle IO exceptions or security exceptions
                    {
                        // IO or security errors turn into a failed result that carries the
                        // exception message, instead of escaping from the callback.
                        resp = e.Message;
                    }
                }
                else // download failed and we have a response string.
                    resp = ar.Response;

                // if we are here download has failed so we have to report it back
                if (asyncCallback != null)
                    asyncCallback(new NetAsyncResult(false, ar.Stream, resp, asyncState, null, null));
            }, asyncState);
        }

        // Starts asynchronous request to download the file object or a directory into a local path in a static method.
        public static NetRequest Download(NetFile file, string localPath, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            return file.Download(localPath, asyncCallback, asyncState);
        }

        // When implemented in derived class, starts asynchronous request to upload a file from stream into the current object.
        public abstract NetRequest Upload(System.IO.Stream stream, string name, NetAsyncCallback asyncCallback, object asyncState = null);

        // Starts asynchronous request to upload a file from stream into a directory object in a static method.
        public static NetRequest Upload(NetFile remoteDir, System.IO.Stream stream, string name, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            return remoteDir.Upload(stream, name, asyncCallback, asyncState);
        }

        // Starts asynchronous request to upload a local directory into object directory with all recursive subdirectories or upload a single file with localFile path.
        public NetRequest Upload(string localFile, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (!IsDirectory)
                throw new NotSupportedException("It is only possible to upload files to the folder object.");

            if (LocalFile.FileExists(localFile))
            {
                // The stream stays open during the asynchronous upload and is closed in the
                // completion callback. It is closed here only if starting the upload throws.
                var localStream = LocalFile.OpenFile(localFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                try
                {
                    return Upload(localStream, System.IO.Path.GetFileName(localFile), (result) =>
                    {
                        localStream.Close();
                        if (asyncCallback != null)
                            asyncCallback(result);
                    }, asyncState);
                }
                catch (Exception e)
                {
                    if (localStream != null)
                        localStream.Close();
                    // The exception is rethrown to the caller after the stream is closed.
                    throw e; // continue to fire the exception
                }
            }
            else if (LocalFile.DirectoryExists(localFile))
            {
                // A path that names a directory starts a recursive upload, which first creates a
                // remote folder named after the last part of that path.
                return new RecursiveUploadRequest(this, localFile, asyncCallback, asyncState);
            }
            else
                throw new System.IO.FileNotFoundException();
        }

        // Starts asynchronous request to upload a local directory into object directory with all recursive subdirectories in a static method.
        public static NetRequest Upload(NetFile remoteDir, string localFile, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            return remoteDir.Upload(localFile, asyncCallback, asyncState);
        }

        // When implemented in derived class, creates a temporary file object offline.
        internal abstract NetFile CreateFileOffline(string name, bool isDirectory);
    }
}
