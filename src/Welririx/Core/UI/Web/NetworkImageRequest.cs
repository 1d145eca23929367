using System;
using System.Drawing;
using System.IO;
using System.Net;

using Welririx.UI.Web.Controls;
using Welririx.Core;


namespace Welririx.Core.UI.Web
{
    /// <summary>
    /// Summary description for ImageRequest.
    /// </summary>
    public class NetworkImageRequest : Welririx.UI.Web.Controls.ImageGenerator
    {
        /// <summary>
        /// This is the method that is called when an image request is processed.
        /// A inherited class must define this method, and load or generate a bitmap
        /// and optionally a client control map.
        ///
        /// Images on a network share are read while impersonating the configured network access user,
        /// so the user does not need access to the share himself.
        /// Only images in the folders, or under the URLs, that the imageSources setting lists are read.
        /// </summary>
        /// <param name="map">Image Map.</param>
        /// <param name="im">Image.</param>
        protected override void Generate(out ClientImageMap map, out Image im)
        {
            // This records whether impersonation is active, so that both the normal path and the
            // catch revert it only after a successful logon.
            bool impLoggedOn = false;
            string path = this.Request.QueryString["path"];

            try
            {
                // no image by default
                im = null;
                // Every branch that only logs leaves both outputs null, so the caller receives no
                // image.
                map = null;

                // make sure request set path
                if (path != null && path.Length > 0)
                {
                    // Any path containing "http" or "//" anywhere takes the URL branch.
                    // IsImageSource then parses it as a Uri, and a string that does not parse
                    // throws into the catch below.
                    if (path.IndexOf("http") >= 0 || path.IndexOf("//") >= 0)
                    {
                        if (!IsImageSource(path, true))
                            ServerApplication.LogEntry("NetworkImageRequest:Generate()", ResultSeverity.Error, 0, "Requested image \"" + path + "\" is not in an image source.");
                        else
                        {
                            WebRequest webReq = WebRequest.Create(path);

                            using (WebResponse webResp = webReq.GetResponse())
                            {
                                Stream respStream = webResp.GetResponseStream();

                                BinaryReader br = new BinaryReader(respStream);

                                MemoryStream mem = new MemoryStream();

                                byte[] buf = new byte[1024];
                                // The response is read in 1024-byte blocks until Read returns 0.
                                int ret = br.Read(buf, 0, buf.Length);

                                while (ret > 0)
                                {
                                    mem.Write(buf, 0, ret);

                                    ret = br.Read(buf, 0, buf.Length);
                                }

                                // A GDI+ Bitmap needs its stream to stay open for the image's
                                // lifetime. It is therefore built on an undisposed memory copy,
                                // not on the response stream that the using block closes.
                                im = new System.Drawing.Bitmap(mem);
                            }
                        }
                    }
                    else
                    {
                        Result result = Result.Success;

                        // if path is a network share then impersonate the network access user
                        if (path.StartsWith(@"\\"))
                        {
                            string domain = ServerApplication.SysConfig.NetworkAccessDomain;
                            string user = ServerApplication.SysConfig.NetworkAccessUser;
                            string password = ServerApplication.SysConfig.NetworkAccessPassword;
                            result = Impersonation.LogonAsUser(domain, user, password);
                            if (result.IsSuccess)
                            {
                                impLoggedOn = true;
                            }
                        }

                        // if impersonation succeeds then return the image
                        if (result.IsSuccess)
                        {
                            if (!IsImageSource(path, false))
                            {
                                ServerApplication.LogEntry("NetworkImageRequest:Generate()", ResultSeverity.Error, 0, "Requested image \"" + path + "\" is not in an image source.");
                            }
                            else if (File.Exists(path))
                            {
                                // FileShare.Read lets other readers open the file at the same
                                // time. The file is copied to memory so its handle is released
                                // when the using block ends, while the Bitmap keeps the copy.
                                using (FileStream fis = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                                {
                                    MemoryStream mem = new MemoryStream();
                                    fis.CopyTo(mem);
                                    im = new System.Drawing.Bitmap(mem);
                                }
                            }
                            else
                            {
                                ServerApplication.LogEntry("NetworkImageRequest:Generate()", ResultSeverity.Error, 0, "Requested image \"" + path + "\" was not found.");
                            }

                            // After the revert, result holds the revert outcome. Without
                            // impersonation it is still the earlier Success, so nothing is logged.
                            if (impLoggedOn == true)
                                result = Impersonation.RevertBackToSelf();
                            if (!result.IsSuccess)
                            {
                                ServerApplication.LogEntry("NetworkImageRequest:Generate()", result);
                            }
                        }
                        else
                        {
                            ServerApplication.LogEntry("NetworkImageRequest:Generate()", result);
                        }
                    }
                }
                else
                {
                    ServerApplication.LogEntry("NetworkImageRequest:Generate()", ResultSeverity.Error, 0, "\"path\" parameter not found in querystring.");
                }
            }
            catch (Exception ex)
            {
                // Reverting comes before building the error image, so that the rest of the request
                // does not run as the network account.
                if (impLoggedOn == true)
                    Impersonation.RevertBackToSelf();
                GenerateErrorImage( out map, out im, ex);
                ServerApplication.LogEntry("NetworkImageRequest:Generate()", ResultSeverity.Critical, 0, "path=" + path + " " + ex.Message);
            }
        }

        /// <summary>
        /// Whether the URL starts with one of the URLs, or the file lies in one of the folders (relative to the web root),
        /// that the imageSources setting lists, separated by semicolons.
        /// </summary>
        private static bool IsImageSource(string path, bool isUrl)
        {
            // Both sides are normalized before the prefix test, so ".." segments are resolved. For
            // example, "\\srv\img\..\other\a.png" is compared as "\\srv\other\a.png".
            string full = isUrl ? new Uri(path).AbsoluteUri : Path.GetFullPath(path);
            foreach (string source in ServerApplication.SysConfig.ImageSources.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Entries containing "://" are URL roots, and all others are folders. A rooted
                // folder entry stays as written, because Path.Combine returns it unchanged.
                if (source.Contains("://") != isUrl)
                    continue;
                // The trailing separator is trimmed and exactly one is appended. Root "images"
                // then matches "images\a.png" but not "imagesOld\a.png".
                string root = (isUrl ? new Uri(source).AbsoluteUri : Path.GetFullPath(Path.Combine(ServerApplication.Path, source))).TrimEnd('/', Path.DirectorySeparatorChar);
                if (full.StartsWith(root + (isUrl ? '/' : Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            // An empty setting, or no matching entry, rejects the path.
            return false;
        }
    }
}
