using System;
using System.IO;

namespace Renvaren.Net
{
    /// <summary>
    /// Provides methods and properties to interact with resources at a WebDav server.
    /// </summary>
    public class WebDavFile : NetFile
    {
        /// <summary>
        /// The WebDavClient instance.
        /// </summary>
        public WebDavClient Client { get; private set; }

        /// <summary>
        /// Determines if the object is an executable.
        /// </summary>
        public bool IsExecutable { get; set; }

        /// <summary>
        /// Gets the string specifying the media type of the resource.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// Gets the URL of the file object.
        /// </summary>
        public string URL { get { return Client.MakeFullURL(FullPath); } }

        #region construction
        internal WebDavFile(string name, EnumFolderProp prop, WebDavFile parent)
        {
            ParentDirectory = parent;
            Client = (parent != null) ? parent.Client : null;

            // A trailing "/" marks a directory and is removed from Name. For example, "docs/"
            // gives Name "docs" with IsDirectory true, while "/" gives an empty Name for the root.
            if (IsDirectory = name.EndsWith("/"))
                Name = name.Substring(0, name.Length - 1);
            else
                Name = name;

            if (prop != null)
            {
                try
                {
                    // A missing content length means size 0, and an unparsable one also falls back
                    // to 0 through the catch below.
                    Size = (string.IsNullOrEmpty(prop.getcontentlength) ? 0 : Convert.ToInt32(prop.getcontentlength));
                }
                catch
                {
                    Size = 0;
                }
                // A missing or malformed date leaves the corresponding time unset.
                DateTime time;
                if (DateTime.TryParse(prop.getlastmodified, out time))
                    FileTime = time;
                if (DateTime.TryParse(prop.creationdate, out time))
                    CreationTime = time;

                IsExecutable = prop.executable;
                ContentType = prop.getcontenttype;
            }
        }

        /// <summary>
        /// Creates a new WebDavFile object to access the root directory.
        /// </summary>
        /// <param name="url">The service endpoind URL of the WebDav server.</param>
        /// <param name="login">The login user name to access the WebDav server.</param>
        /// <param name="password">The login password to access the WebDav server.</param>
        /// <returns>The WebDavFile object.</returns>
        public static WebDavFile Create(string url, string login, string password)
        {
            var client = new WebDavClient(url, login, password);
            // The root gets Client set here because it has no parent to inherit one from. Every
            // other object takes its Client from its parent.
            return new WebDavFile("/", null, null) {Client = client};
        }
        #endregion

        /// <summary>
        /// Starts an asynchronous operation to enumerate the current directory object.
        /// </summary>
        /// <param name="asyncCallback">Specifies the delegate to call when the operation is complete.</param>
        /// <param name="asyncState">Specifies an application defined object to be passed to the callback.</param>
        /// <returns>Returns the NetRequest object to abort the operation, or null if the operation is not supported.</returns>
        public override NetRequest StartEnum(NetEnumCallback asyncCallback, object asyncState = null)
        {
            if (!IsDirectory)
                throw new NotSupportedException("It is only possible to enumerate the directory object.");

            return Client.BeginEnumFolder(this, asyncCallback, asyncState);
        }

        /// <summary>
        /// Starts an asynchronous operation to delete the file object.
        /// </summary>
        /// <param name="asyncCallback">Specifies the delegate to call when the operation is complete.</param>
        /// <param name="asyncState">Specifies an application defined object to be passed to the callback.</param>
        /// <returns>Returns the NetRequest object to abort the operation, or null if the operation is not supported.</returns>
        public override NetRequest Delete(NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (IsDirectory)
                return Client.BeginDeleteFolder(FullPath, asyncCallback, asyncState);
            else
                return Client.BeginDeleteFile(FullPath, asyncCallback, asyncState);
        }

        /// <summary>
        /// Starts an asynchronous operation to rename the file object.
        /// </summary>
        /// <param name="newName">Specifies a new file name.</param>
        /// <param name="overwrite">Specifies whether overwrite an existing file name or not</param>
        /// <param name="asyncCallback">Specifies the delegate to call when the operation is complete.</param>
        /// <param name="asyncState">Specifies an application defined object to be passed to the callback.</param>
        /// <returns>Returns the NetRequest object to abort the operation, or null if the operation is not supported.</returns>
        public override NetRequest Rename(string newName, bool overwrite, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (IsDirectory)
                return Client.BeginRenameFile(FullPath + "/", newName + "/", overwrite, asyncCallback, asyncState);
            else
                return Client.BeginRenameFile(FullPath, newName, overwrite, asyncCallback, asyncState);
        }

        /// <summary>
        /// Starts an asynchronous operation to create a directory in the current directory object.
        /// </summary>
        /// <param name="name">Specifies the name of a directory.</param>
        /// <param name="asyncCallback">Specifies the delegate to call when the operation is complete.</param>
        /// <param name="asyncState">Specifies an application defined object to be passed to the callback.</param>
        /// <returns>Returns the NetRequest object to abort the operation, or null if the operation is not supported.</returns>
        public override NetRequest MakeDirectory(string name, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (!IsDirectory)
                throw new NotSupportedException("It is only possible to make a sub-directory in a directory object.");

            return Client.BeginCreateDirectory(this.FullPath + "/" + name, (ar) =>
            {
                if (asyncCallback != null)
                {
                    if (ar.Succeeded)
                        ar.File = new WebDavFile(name, null, this) { IsDirectory = true, CreationTime = DateTime.Now, FileTime = DateTime.Now };

                    asyncCallback(ar);
                }
            }, asyncState);
        }

        // Downloads the file object asynchronously.
        public override NetRequest Download(NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (IsDirectory)
                throw new FileNotFoundException("Cannot get a stream for directory objects");

            return Client.BeginDownload(FullPath, asyncCallback, asyncState);
        }

        /// <summary>
        /// Starts an asynchronous operation to upload a file from stream into the current object.
        /// </summary>
        /// <param name="stream">Specifies the stream containing data.</param>
        /// <param name="name">Specifies the name of the uploaded file to be created on the server.</param>
        /// <param name="asyncCallback">Specifies the delegate to call when the operation is complete.</param>
        /// <param name="asyncState">Specifies an application defined object to be passed to the callback.</param>
        /// <returns>Returns the NetRequest object to abort the operation, or null if the operation is not supported.</returns>
        public override NetRequest Upload(Stream stream, string name, NetAsyncCallback asyncCallback, object asyncState = null)
        {
            if (!IsDirectory)
                throw new NotSupportedException("It is only possible to upload to a directory object.");

            return Client.BeginUpload(stream, this.FullPath + "/" + name, asyncCallback, asyncState);
        }

        // Creates a temporary file instance without connection.
        internal override NetFile CreateFileOffline(string name, bool isDirectory)
        {
            // CreateFileOffline depends on the constructor's trailing-slash rule to mark a
            // directory, so a "/" is appended when the caller asks for one.
            if (isDirectory && !name.EndsWith("/"))
                name += "/";
            return new WebDavFile(name, null, this);
        }
    }
}
