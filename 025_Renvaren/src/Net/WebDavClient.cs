/*
 * A WebDAV client built on HttpWebRequest. Every operation resolves its path against the folder
 * part of the base URL and starts an asynchronous request. The result is reported through a
 * callback, and each operation also returns a NetRequest wrapping the request. Folder listing
 * sends PROPFIND and deserializes the multistatus reply into the EnumFolder classes. Create,
 * delete and move send a bodiless request through BeginSimpleRequest, which judges success from
 * the response body. Upload first obtains the request stream, copies the data into it, and then
 * completes the same request through BeginSimpleRequest.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;

namespace Renvaren.Net
{
	public class WebDavClient
	{
		/// <summary>
		/// Credentials are kept only when both login and password are non-null. Otherwise requests
		/// are sent without credentials.
		/// </summary>
		private string
			_Login,
			_Password;
		private string _RemotePathPrefix; //Path part of URL such as "/myfolder"
		/// <summary>
		/// Scheme and Server are taken from the absolute URL. Server holds the host, plus the port
		/// only when it is not the scheme's default. The URL's path becomes the prefix for every
		/// remote path.
		/// </summary>
		public WebDavClient(string url, string login, string password)
		{
			Uri uri = new Uri(url, UriKind.Absolute);
			Scheme = uri.Scheme;
			Server = uri.GetComponents(UriComponents.Host | UriComponents.Port, UriFormat.UriEscaped);
			_RemotePathPrefix = uri.AbsolutePath;
			if (login != null && password != null)
			{
				_Login = login;
				_Password = password;
			}
		}

		/// <summary>
		/// Joins the prefix and remotePath with exactly one slash. Prefix "/dav" with "a.txt" gives
		/// "/dav/a.txt", and prefix "/dav/" with "/a.txt" gives "/dav/a.txt". TrimEnd removes every
		/// trailing slash from the prefix.
		/// </summary>
		private string MakeFullRemotePath(string remotePath)
		{
			string path = _RemotePathPrefix;
			if (!path.EndsWith("/") && !remotePath.StartsWith("/"))
			{
				path += "/";
			}
			else if (path.EndsWith("/") && remotePath.StartsWith("/"))
			{
				path = path.TrimEnd("/".ToCharArray());
			}
			path += remotePath;
			return path;
		}

		public string Scheme { get; private set; }

		public string Server { get; private set; }


		/// <summary>
		/// A path that already starts with the prefix, such as an href from a folder listing, is
		/// used unchanged. Any other path is joined to the prefix first. The whole URL is then
		/// escaped.
		/// </summary>
		public string MakeFullURL(string remotePath)
		{
			string rpath = remotePath.StartsWith(_RemotePathPrefix) ? remotePath : MakeFullRemotePath(remotePath);
			return Uri.EscapeUriString(Scheme + "://" + Server + rpath);
		}

		/// <summary>
		/// Folder requests get a trailing slash appended.
		/// </summary>
		private HttpWebRequest CreateDavRequest(string remotePath, bool isFolder)
		{
			string path = MakeFullRemotePath(remotePath);
			if (isFolder && !path.EndsWith("/")) path += "/";

			Uri url = new Uri(Scheme + @"://" + Server + path, UriKind.Absolute);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			if (_Login != null && _Password != null)
			{
				request.Credentials = new NetworkCredential(_Login, _Password);
			}
			return request;
		}

		/// <summary>
		/// The folder may be given as a WebDavFile, whose FullPath is used and which is passed on
		/// as the parent in the result, or as a path string. Any other type throws.
		/// </summary>
		public NetRequest BeginEnumFolder(object remoteFolderObj, NetEnumCallback callback, object state = null)
		{
			string remoteFolder;
			WebDavFile parent = null;
			if (remoteFolderObj is WebDavFile)
			{
				parent = remoteFolderObj as WebDavFile; remoteFolder = parent.FullPath;
			}
			else if (remoteFolderObj is string)
			{
				remoteFolder = remoteFolderObj as string;
			}
			else
			{
				throw new ArgumentException("Invalid remoteFolderObj parameter. It must be either WebDavFile object or the full path string.");
			}

			HttpWebRequest req = CreateDavRequest(remoteFolder, true);
			req.Method = "PROPFIND";
			req.ContentType = req.Accept = "text/xml";
			req.Headers["charset"] = "utf-8";
			// Depth 1 asks the server for the folder itself and its immediate children only, not
			// the whole subtree.
			req.Headers["Depth"] = "1";
			// The callback runs once, whether the request succeeds or fails. On failure, root is
			// null and the exception is carried in the result.
			req.BeginGetResponse((ar) =>
			{
				EnumFolderRoot root = null;
				Exception exc = null;
				try
				{
					using (WebResponse resp = req.EndGetResponse(ar))
					{
						using (Stream s = resp.GetResponseStream())
						{
							XmlSerializer ser = new XmlSerializer(typeof(EnumFolderRoot));
							root = (EnumFolderRoot)ser.Deserialize(s);

						}
					}
				}
				catch (Exception ex)
				{
					exc = ex;
				}
				if (callback != null)
					callback(new WebDavEnumResult(parent, remoteFolder, root, exc, ar.AsyncState));
			}, state);
			return new NetRequest(req);
		}

		/// <summary>
		/// The response stream is disposed as soon as the callback returns, so the callback must
		/// read it synchronously.
		/// </summary>
		public NetRequest BeginDownload(string remotePath, NetAsyncCallback callback, object state = null)
		{
			var req = CreateDavRequest(remotePath, false);
			req.Method = "GET";
			req.BeginGetResponse((ar) =>
			{
				try
				{
					using (WebResponse resp = req.EndGetResponse(ar))
					{
						using (Stream s = resp.GetResponseStream())
						{
							if (callback != null)
								callback(new NetAsyncResult(true, s, string.Empty, ar.AsyncState, null, null));
						}
					}
				}
				catch (WebException webex)
				{
					if (callback != null)
						callback(new NetAsyncResult(false, null, GetWebExeptionText(webex), ar.AsyncState, null, null));
				}
				catch (Exception ex)
				{
					if (callback != null)
						callback(new NetAsyncResult(false, null, ex.Message, ar.AsyncState, null, null));
				}
			}, state);
			return new NetRequest(req);
		}
		/// <summary>
		/// BeginUpload
		/// </summary>
		/// <param name="stream">Stream to upload</param>
		/// <param name="remotePath">Destination path</param>
		/// <param name="callback">Asynchronous callback</param>
		/// <param name="state">State</param>
		public NetRequest BeginUpload(Stream stream, string remotePath, NetAsyncCallback callback, object state = null)
		{
			// The source stream is copied in 8192-byte blocks into the PUT request stream. The
			// request is then completed by BeginSimpleRequest. If no upload stream was obtained,
			// the failure result is passed through unchanged.
			return this.BeginGetUploadStream(remotePath, (ar) =>
			{
				try
				{
					if (ar.Stream != null && ar.Request != null)
					{
						//copy stream content to the ar.Stream
						byte[] buf = new byte[8192];
						int i;
						while ((i = stream.Read(buf, 0, buf.Length)) > 0)
						{
							ar.Stream.Write(buf, 0, i);
						}
						ar.Stream.Close();
						if (ar.Request != null)
						{
							this.BeginSimpleRequest(ar.Request, callback, state);
						}
					}
					else
					{
						if (callback != null)
							callback(ar);
					}
				}
				catch (Exception exc)
				{
					if (callback != null)
						callback(new NetAsyncResult(false, System.IO.Stream.Null, exc.Message, state, null, null));
				}

			}, state);
		}
		/// <summary>
		/// BeginGetUploadStream - Webdav
		/// </summary>
		public NetRequest BeginGetUploadStream(string remotePath, NetAsyncCallback callback, object state = null)
		{
			var req = CreateDavRequest(remotePath, false);
			req.Method = "PUT";
			req.ContentType = "application/octet-stream";

			// The request stream is disposed once the callback returns, so the callback has to
			// write everything before returning. The result carries the request so that the caller
			// can finish it.
			req.BeginGetRequestStream((ar) =>
			{
				try
				{
					using (Stream s = req.EndGetRequestStream(ar))
					{
						if (callback != null)
							callback(new NetAsyncResult(true, s, string.Empty, ar.AsyncState, req, null));
					}
				}
				catch (Exception ex)
				{
					if (callback != null)
						callback(new NetAsyncResult(false, System.IO.Stream.Null, ex.Message, ar.AsyncState, null, null));
				}
			}, state);
			return new NetRequest(req);
		}


		public NetRequest BeginCreateDirectory(string remotePath, NetAsyncCallback callback, object state = null)
		{
			var req = CreateDavRequest(remotePath, true);
			// MKCOL is the WebDAV method for creating a collection, meaning a folder.
			req.Method = "MKCOL";
			this.BeginSimpleRequest(req, callback, state);
			return new NetRequest(req);
		}

		public NetRequest BeginDeleteFile(string remotePath, NetAsyncCallback callback, object state = null)
		{
			HttpWebRequest HttpWReq = this.CreateDavRequest(remotePath, false);
			HttpWReq.Method = "DELETE";
			this.BeginSimpleRequest(HttpWReq, callback, state);
			return new NetRequest(HttpWReq);
		}

		public NetRequest BeginDeleteFolder(string remotePath, NetAsyncCallback callback, object state = null)
		{
			HttpWebRequest HttpWReq = this.CreateDavRequest(remotePath, true);
			HttpWReq.Method = "DELETE";
			this.BeginSimpleRequest(HttpWReq, callback, state);
			return new NetRequest(HttpWReq);
		}

		public NetRequest BeginMoveFile(string remotePath, string newPath, bool overwrite, NetAsyncCallback callback, object state = null)
		{
			var req = CreateDavRequest(remotePath, false);
			req.Method = "MOVE";
			req.Headers["Overwrite"] = overwrite ? "T" : "F";
			// The Destination header takes a full escaped URL built by MakeFullURL, not just a
			// path.
			req.Headers["Destination"] = MakeFullURL(newPath);
			this.BeginSimpleRequest(req, callback, state);
			return new NetRequest(req);
		}
		
		/// <summary>
		/// Replaces the last path segment and then moves the item. "/dav/docs/old.txt" with
		/// "new.txt" gives "/dav/docs/new.txt". For "/dav/docs/old/", the search starts before the
		/// trailing slash, giving "/dav/docs/new". A path with no slash becomes newName alone.
		/// </summary>
		public NetRequest BeginRenameFile(string remotePath, string newName, bool overwrite, NetAsyncCallback callback, object state = null)
		{
			string path;
			int i = remotePath.EndsWith("/") ?
				remotePath.LastIndexOf('/', remotePath.Length - 2) : remotePath.LastIndexOf('/');
			if (i >= 0)
				path = remotePath.Substring(0, i + 1) + newName;
			else
				path = newName;
			return this.BeginMoveFile(remotePath, path, overwrite, callback, state);
		}

        //PRIVATE METHODS

		private void BeginSimpleRequest(HttpWebRequest req, NetAsyncCallback callback, object state = null)
		{
			// At most one Read of up to 8192 bytes is made from the response. An empty body counts
			// as success. A non-empty body is decoded as UTF-8, returned as the text, and counts
			// as success only if it contains "201 Created".
			req.BeginGetResponse((ar) =>
			{
				string errText = null;
				try
				{
					using (WebResponse resp = req.EndGetResponse(ar))
					{
						long conLen = resp.ContentLength;
						// A missing or oversized ContentLength is capped, for example -1 or 20000
						// becomes 8192.
						if (conLen <= 0 || conLen > 8192) conLen = 8192;
						using (Stream s = resp.GetResponseStream())
						{
							byte[] buf = new byte[conLen];
							int totalSize = s.Read(buf, 0, buf.Length);
							if (totalSize >= 0)
							{
								errText = string.Empty;
								bool isComplete = false;
								if (totalSize == 0 || (errText = UTF8Encoding.UTF8.GetString(buf, 0, totalSize)).IndexOf("201 Created") >= 0)
									isComplete = true;
								if (callback != null)
									callback(new NetAsyncResult(isComplete, null, errText, ar.AsyncState, null, null));
								return;
							}
						}
					}
				}
				catch (WebException webex)
				{
					errText = GetWebExeptionText(webex);
				}
				catch (Exception ex)
				{
					errText = ex.Message;
				}
				if (callback != null)
					callback(new NetAsyncResult(false, null, errText, ar.AsyncState, null, null));
			}, state);
		}

		/// <summary>
		/// Without a response, only the status name is returned. A response body longer than 8
		/// characters is returned as is. Otherwise, or if the body cannot be read, the status is
		/// returned along with the response headers.
		/// </summary>
		private string GetWebExeptionText(WebException we)
		{
			if (we.Response == null)
				return we.Status.ToString();
			try
			{
				using (Stream s = we.Response.GetResponseStream())
				{
					StreamReader sr = new StreamReader(s);
					string respXml = sr.ReadToEnd();
					if (respXml.Length > 8) return respXml;
				}
			}
			catch
			{
				//Workaround for error "Cannot read from a closed stream"
			}

			return we.Status.ToString() + "\r\n\r\nHeaders:\r\n" + we.Response.Headers.ToString();
		}
	}

	/// <summary>
	/// These classes mirror a multistatus reply: each response element has an href and one
	/// propstat, and the propstat holds a status and the file properties.
	/// </summary>
	[XmlRoot(ElementName = "multistatus", Namespace = "DAV:")]
	public class EnumFolderRoot
	{
		[XmlElement(ElementName = "response")]
		public List<EnumFolderResponse> Responses { get; set; }
	}

	public class EnumFolderResponse
	{
		[XmlElement(ElementName = "href")]
		public string href { get; set; }
		[XmlElement(ElementName = "propstat")]
		public EnumFolderPropStat propstat { get; set; }
	}
	public class EnumFolderPropStat
	{
		[XmlElement(ElementName = "status")]
		public string status { get; set; }
		[XmlElement(ElementName = "prop")]
		public EnumFolderProp prop { get; set; }
	}
	public class EnumFolderProp
	{
		[XmlElement(ElementName="creationdate")]
		public string creationdate { get; set; }
		[XmlElement(ElementName="getlastmodified")]
		public string getlastmodified { get; set; }
		[XmlElement(ElementName="getetag")]
		public string getetag { get; set; }
		[XmlElement(ElementName="getcontenttype")]
		public string getcontenttype { get; set; }
		[XmlElement(ElementName="getcontentlength")]
		public string getcontentlength { get; set; }
		[XmlElement(ElementName="executable")]
		public bool executable { get; set; }
		[XmlElement(ElementName="supportedlock")]
		public EnumFolderLock supportedlock { get; set; }
	}
	public class EnumFolderLock
	{
		[XmlElement(ElementName="lockentry")]
		public List<EnumFolderLockEntry> lockentry { get; set; }
	}
	public class EnumFolderLockEntry
	{
	}
}
