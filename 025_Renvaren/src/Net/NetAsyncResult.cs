using System.IO;
using System.Net;

namespace Renvaren.Net
{
	/// <summary>
	/// The result of an asynchronous operation.
	/// </summary>
	public class NetAsyncResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NetAsyncResult"/> class.
		/// </summary>
		/// <param name="succeeded">if set to <c>true</c> if the asynchronous operation succeded, <c>false</c> otherwise.</param>
		/// <param name="stream">The result stream.</param>
		/// <param name="response">The response.</param>
		/// <param name="state">The state object.</param>
		/// <param name="request">The request.</param>
		internal NetAsyncResult(bool succeeded, Stream stream, string response, object state, HttpWebRequest request, NetFile file)
		{
			this.Succeeded = succeeded;
			this.Stream = stream;
			this.Response = response;
			this.State = state;
			this.Request = request;
			this.File = file;
		}

		/// <summary>
		/// Copies every field, including File, so a derived result can start from an existing one.
		/// </summary>
		internal NetAsyncResult(NetAsyncResult ar)
		{
			this.Succeeded = ar.Succeeded;
			this.Stream = ar.Stream;
			this.Response = ar.Response;
			this.State = ar.State;
			this.Request = ar.Request;
			this.File = ar.File;
		}

		/// <summary>
		/// Gets a value indicating whether this instance succeeded.
		/// </summary>
		/// <value><c>true</c> if this instance succeeded; otherwise, <c>false</c>.</value>
		public bool Succeeded { get; private set; }
		
		/// <summary>
		/// Gets the stream.
		/// </summary>
		/// <value>The stream.</value>
		public Stream Stream { get; private set; }
		
		/// <summary>
		/// Gets the response.
		/// </summary>
		/// <value>The response.</value>
		public string Response { get; private set; }

		/// <summary>
		/// Gets the file that holds the result.
		/// </summary>
		/// <value>The file.</value>
		public NetFile File { get; internal set; }

		/// <summary>
		/// Gets the state object.
		/// </summary>
		/// <value>The state object.</value>
		public object State { get; private set; }
		
		/// <summary>
		/// Gets the request.
		/// </summary>
		/// <value>The request.</value>
		public HttpWebRequest Request { get; private set; }
	}

	/// <summary>
	/// A partial result of an asynchronous operation.
	/// </summary>
	public class PartialNetAsyncResult : NetAsyncResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PartialNetAsyncResult"/> class.
		/// </summary>
		/// <param name="ar">The result of the asynchronous operation.</param>
		/// <param name="file">The file used to store the result.</param>
		/// <param name="localPath">The path of the local file.</param>
		internal PartialNetAsyncResult(NetAsyncResult ar, NetFile file, string localPath)
			: base(ar)
		{
			this.File = file;
			this.LocalPath = localPath;
			// The operation continues by default only if the underlying result succeeded.
			this.Continue = ar.Succeeded;
		}

		/// <summary>
		/// Gets the path of the local file.
		/// </summary>
		/// <value>The local path.</value>
		public string LocalPath { get; protected set; }

		/// <summary>
		/// Gets or sets a value indicating whether the operation is to continue.
		/// </summary>
		/// <value><c>true</c> if the operation is to continue; otherwise, <c>false</c>.</value>
		public bool Continue { get; set; }
	}
}
