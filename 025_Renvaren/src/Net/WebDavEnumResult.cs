using System;
using System.Collections.Generic;

namespace Renvaren.Net
{
    /// <summary>
    /// Turns the responses of a WebDAV PROPFIND (Depth 1) into the files and directories of the folder.
    /// </summary>
    public class WebDavEnumResult : NetEnumResult
    {
        private readonly Queue<WebDavFile> _Files = new Queue<WebDavFile>();

        internal WebDavEnumResult(WebDavFile parent, string remoteFolder, EnumFolderRoot root, Exception exc, object state)
            : base(exc, state)
        {
            if (root == null || root.Responses == null)
                return;

            var paths = new List<string>();
            foreach (var response in root.Responses)
                paths.Add(ResponsePath(response.href));

            // The folder itself is the response whose path holds all the others.
            int self = -1;
            for (int i = 0; i < paths.Count; i++)
            {
                if (self < 0 || paths[i].Length < paths[self].Length)
                    self = i;
            }
            for (int i = 0; i < paths.Count; i++)
            {
                if (i != self && !paths[i].StartsWith(paths[self] + "/"))
                    self = -1;
            }

            for (int i = 0; i < paths.Count; i++)
            {
                if (i == self)
                    continue;
                var response = root.Responses[i];
                string name = paths[i].Substring(paths[i].LastIndexOf('/') + 1);
                if (response.href.EndsWith("/"))
                    name += "/";
                _Files.Enqueue(new WebDavFile(name, response.propstat != null ? response.propstat.prop : null, parent));
            }
        }

        /// <summary>
        /// The unescaped path of an href, without a trailing slash; an href may be a full URL.
        /// </summary>
        private static string ResponsePath(string href)
        {
            Uri uri;
            string path = Uri.TryCreate(href, UriKind.Absolute, out uri) && uri.Scheme.StartsWith("http") ? uri.AbsolutePath : href;
            return Uri.UnescapeDataString(path).TrimEnd('/');
        }

        public override NetFile GetNextFile()
        {
            return _Files.Count > 0 ? _Files.Dequeue() : null;
        }
    }
}
