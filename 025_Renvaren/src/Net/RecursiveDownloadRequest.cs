/*
 * Downloads a remote directory tree into a local folder, one request at a time. BeginDownload
 * creates the local folder, enumerates the remote one and queues its files and subfolders.
 * DownloadNext then downloads the queued files one by one, and once they are gone it takes the
 * next queued subfolder back through BeginDownload, so folders are visited breadth first.
 * WebRequest holds the request in flight so Abort can cancel it, and _Aborted stops later steps.
 * The caller's callback gets one result per file and a final success or failure result.
 */
using System.IO;

namespace Renvaren.Net
{
    /// <summary>
    /// Encapsulates a request downloading a remote directory.
    /// </summary>
    public class RecursiveDownloadRequest : NetRequest
    {
        #region construction and data members
        /// <summary>
        /// Files of the folder being processed. The queue is drained before the next folder is
        /// enumerated, so every entry belongs to the current local path.
        /// </summary>
        System.Collections.Generic.Queue<NetFile> _Files = new System.Collections.Generic.Queue<NetFile>();
        /// <summary>
        /// Subfolders still to visit, each paired with its local target path.
        /// </summary>
        System.Collections.Generic.Queue<DownloadPair> _Folders = new System.Collections.Generic.Queue<DownloadPair>();
        NetAsyncCallback _AsyncCallback;
        object _AsyncState;
        bool _Aborted;

        internal RecursiveDownloadRequest(NetFile netFile, string localPath, NetAsyncCallback asyncCallback, object asyncState = null) : base(null)
        {
            _Aborted = false;

            _AsyncCallback = asyncCallback;
            _AsyncState = asyncState;

            BeginDownload(netFile, localPath);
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

        void BeginDownload(NetFile folder, string localPath)
        {
            if (_Aborted) return;
            DebugTrace.WriteLine("RecursiveDownloadRequest.BeginDownload: " + folder.FullPath + "->" + localPath);

            if (!Renvaren.Net.LocalFile.DirectoryExists(localPath))
                Renvaren.Net.LocalFile.CreateDirectory(localPath);

            var req = folder.StartEnum((NetEnumResult er) =>
            {
                // The enumeration has finished, so Abort has nothing to cancel until the next
                // request starts.
                this.WebRequest = null;
                if (_Aborted) return;
                DebugTrace.WriteLine("RecursiveDownloadRequest.BeginDownload - enum ready:" + (er.Exception != null ? er.Exception.ToString() : ""));

                // Invalid subfolder names throw from DownloadPair and end the whole operation with
                // one failed result carrying the message.
                try
                {
                    NetFile sf;

                    while ((sf = er.GetNextFile()) != null)
                    {
                        if (sf.IsDirectory)
                            _Folders.Enqueue(new DownloadPair(sf, localPath));
                        else
                            _Files.Enqueue(sf);
                    }
                    DownloadNext(localPath);
                }
                catch (System.Exception exc)
                {
                    if (_AsyncCallback != null)
                        _AsyncCallback(new NetAsyncResult(false, null, exc.Message, _AsyncState, null, null));
                }
            });
            this.WebRequest = req.WebRequest;
        }

        void DownloadNext(string localPath)
        {
            if (_Aborted) return;
            try
            {
                if (_Files.Count > 0)
                {
                    NetFile subFile = _Files.Dequeue();
                    string filePath = CombineLocalPath(localPath, subFile.Name);
                    DebugTrace.WriteLine("RecursiveDownloadRequest.DownloadNext: " + subFile.FullPath + "->" + filePath);

                    var req = subFile.Download(filePath, (ar) =>
                        {
                            this.WebRequest = null;
                            // Without a callback, the first failed file stops the run; with one,
                            // its Continue answer decides.
                            bool cont = ar.Succeeded;
                            DebugTrace.WriteLine("RecursiveDownloadRequest.DownloadNext callback: " + cont);

                            if (_AsyncCallback != null)
                            {
                                var car = new PartialNetAsyncResult(ar, subFile, filePath);
                                _AsyncCallback(car);
                                cont = car.Continue;
                            }
                            // Stopping this way sets _Aborted, so no final result is reported.
                            if (!cont) _Aborted = true;
                            if (!_Aborted)
                                DownloadNext(localPath);
                        }, _AsyncState);

                    this.WebRequest = req.WebRequest;
                    return;
                }
                else if (_Folders.Count > 0)
                {
                    DownloadPair pair = _Folders.Dequeue();
                    BeginDownload(pair.Folder, pair.TargetPath);
                    return;
                }
                else
                {
                    // Both queues are empty and the whole tree is done, so a single success result
                    // is reported.
                    if (_AsyncCallback != null)
                        _AsyncCallback(new NetAsyncResult(true, null, string.Empty, _AsyncState, null, null));
                    return;
                }
            }
            catch (System.Exception exc)
            {
                if (_AsyncCallback != null)
                    _AsyncCallback(new NetAsyncResult(false, null, exc.Message, _AsyncState, null, null));
            }
        }

        private static string CombineLocalPath(string localPath, string name)
        {
            // Rejects names that could leave localPath: empty, ".", "..", any slash or backslash,
            // or a rooted path. For example, "a.txt" under "C:\out" gives "C:\out\a.txt", while
            // "..\x" throws IOException.
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(new char[] { '/', '\\' }) >= 0 || Path.IsPathRooted(name))
                throw new IOException("Invalid file name: " + name);
            return Path.Combine(localPath, name);
        }

        class DownloadPair
        {
            public NetFile Folder;
            public string TargetPath;

            public DownloadPair(NetFile folder, string localPath)
            {
                Folder = folder;
                // The local folder is named after the remote one and placed inside the parent's
                // local path.
                TargetPath = CombineLocalPath(localPath, folder.Name);
            }
        }
    }
}
