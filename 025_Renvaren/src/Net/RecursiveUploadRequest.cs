/*
 * Uploads a local directory tree into a remote directory, one request at a time.
 * MakeFolderAndBeginUpload creates a remote folder named after the local one. BeginUpload queues
 * the local folder's files and subfolders, and UploadNext uploads the queued files one by one
 * before taking the next queued subfolder, so folders are handled breadth first. WebRequest holds
 * the request in flight so Abort can cancel it, and _Aborted stops later steps. The caller's
 * callback gets one result per file and a final success or failure result.
 */
using System.IO;

namespace Renvaren.Net
{
    /// <summary>
    /// Encapsulates a request uploading a local directory.
    /// </summary>
    public class RecursiveUploadRequest : NetRequest
    {
        #region construction and data members

        /// <summary>
        /// Names of files in the folder currently being uploaded; UploadNext joins each with that
        /// folder's local path.
        /// </summary>
        System.Collections.Generic.Queue<string> _Files = new System.Collections.Generic.Queue<string>();
        /// <summary>
        /// Local subfolders still to upload, each with the remote folder that will hold it.
        /// </summary>
        System.Collections.Generic.Queue<UploadPair> _Folders = new System.Collections.Generic.Queue<UploadPair>();
        NetAsyncCallback _AsyncCallback;
        object _AsyncState;
        bool _Aborted;

        internal RecursiveUploadRequest(NetFile netFile, string localPath, NetAsyncCallback asyncCallback, object asyncState = null) : base(null)
        {
            _Aborted = false;

            _AsyncCallback = asyncCallback;
            _AsyncState = asyncState;

            MakeFolderAndBeginUpload(netFile, localPath);
        }
        #endregion

        /// <summary>
        /// Aborts th operation.
        /// </summary>
        public override void Abort()
        {
            _Aborted = true;
            base.Abort();
        }

        void MakeFolderAndBeginUpload(NetFile folder, string localPath)
        {
            try
            {
                string folderName = System.IO.Path.GetFileName(localPath);
                // A one-character root path such as "/" has no file name, so its contents go
                // straight into the given remote folder without creating a new one.
                if (folderName == string.Empty && localPath.Length == 1)
                {
                    BeginUpload(folder, localPath);
                    return;
                }
                else
                {
                    var req = folder.MakeDirectory(folderName, (ar) =>
                    {
                        this.WebRequest = null;
                        try
                        {
                        if (ar.Succeeded && ar.File != null)
                        {
                            BeginUpload(ar.File, localPath);
                        }
                        else
                        {
                            // When creation fails or returns no file object, an offline folder
                            // object with the same name is built under the parent and uploading
                            // continues into it.
                            var offfolder = folder.CreateFileOffline(folderName, true);
                            BeginUpload(offfolder, localPath);
                        }
                        }
                        catch (System.Exception exc)
                        {
                            if (_AsyncCallback != null)
                                _AsyncCallback(new NetAsyncResult(false, null, exc.Message, _AsyncState, null, null));
                        }
                    });
                    this.WebRequest = req.WebRequest;
                }
            }
            catch (System.Exception exc)
            {
                // Failures raised before the request starts end the operation with one failed
                // result.
                if (_AsyncCallback != null)
                    _AsyncCallback(new NetAsyncResult(false, null, exc.Message, _AsyncState, null, null));
                return;
            }
        }

        void BeginUpload(NetFile subFolder, string localPath)
        {
            if (_Aborted) return;
            string[] files = Renvaren.Net.LocalFile.GetFileNames(localPath, "*");
            // The file queue is empty here, because UploadNext drains it before dequeuing a
            // folder, so it now holds only this folder's files.
            foreach (string file in files)
                _Files.Enqueue(file);

            string[] folders = Renvaren.Net.LocalFile.GetDirectoryNames(localPath, "*");
            // Each subfolder is paired with subFolder, the remote folder just made, as its future
            // parent.
            foreach (string folder in folders)
                _Folders.Enqueue(new UploadPair(System.IO.Path.Combine(localPath, folder), subFolder));

            UploadNext(subFolder, localPath);
        }

        void UploadNext(NetFile folder, string localPath)
        {
            if (_Aborted) return;
            try
            {

                if (_Files.Count > 0)
                {
                    string file = System.IO.Path.Combine(localPath, _Files.Dequeue());
                    var req = folder.Upload(file, (ar) =>
                    {
                        this.WebRequest = null;
                        // Without a callback, the first failed upload stops the run; with one, the
                        // Continue answer of the partial result decides, and stopping skips the
                        // final result.
                        bool cont = ar.Succeeded;
                        if (_AsyncCallback != null)
                        {
                            var car = new PartialNetAsyncResult(ar, folder, file);
                            _AsyncCallback(car);
                            cont = car.Continue;
                        }
                        if (!cont) _Aborted = true;
                        if (!_Aborted)
                            UploadNext(folder, localPath);
                    });
                    this.WebRequest = req.WebRequest;
                    return;
                }
                else if (_Folders.Count > 0)
                {
                    UploadPair pair = _Folders.Dequeue();
                    MakeFolderAndBeginUpload(pair.Folder, pair.LocalPath);
                    return;
                }
                else
                {
                    // Both queues are empty, so the whole tree has been uploaded and one success
                    // result is reported.
                    if (_AsyncCallback != null)
                        _AsyncCallback(new NetAsyncResult(true, null, string.Empty, _AsyncState, null, null));
                    return;
                }
            }
            catch (System.Exception exc)
            {
                if (_AsyncCallback != null)
                    _AsyncCallback(new NetAsyncResult(false, null, exc.Message, _AsyncState, null, null));
                return;
            }
        }

        class UploadPair
        {
            public string LocalPath;
            public NetFile Folder;

            public UploadPair(string file, NetFile folder)
            {
                LocalPath = file;
                Folder = folder;
            }
        }
    }
}
