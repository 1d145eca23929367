/*
 * Requests images through NetworkImageRequest.aspx by path or URL and checks the bytes sent back,
 * together with what the site logged during the request. Png makes a small known image, and
 * AssertIsPng checks its size and one red pixel, so a pass means the image came through intact.
 * Paths outside the image sources, missing files, content that isn't an image and a network share
 * each get an empty body or an error image, plus a log entry.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class NetworkImageRequestTests
    {
        private static byte[] Png()
        {
            using (var bmp = new Bitmap(7, 5))
            using (var mem = new MemoryStream())
            {
                bmp.SetPixel(3, 2, Color.Red);
                bmp.Save(mem, ImageFormat.Png);
                return mem.ToArray();
            }
        }

        /// <summary>Gets the page with the given path; log is what the site logged meanwhile.</summary>
        private static byte[] Request(string path, out string log)
        {
            // The log length before the request marks where the new entries start, which relies on
            // the log only growing.
            int start = Site.LogText().Length;
            // A null path sends no path parameter at all.
            var url = "NetworkImageRequest.aspx" + (path == null ? "" : "?path=" + Uri.EscapeDataString(path));
            var body = new Site().Send(new HttpRequestMessage(HttpMethod.Get, url)).Content.ReadAsByteArrayAsync().Result;
            log = Site.LogText().Substring(start);
            return body;
        }

        private static void AssertIsPng(byte[] body)
        {
            var im = new Bitmap(new MemoryStream(body));
            Assert.Equal(new Size(7, 5), im.Size);
            Assert.Equal(Color.Red.ToArgb(), im.GetPixel(3, 2).ToArgb());
        }

        private static string ImageFile()
        {
            // A GUID file name under App_Data/Images keeps tests from sharing a file in that
            // served folder.
            return Path.Combine(Site.WebRoot, "App_Data/Images", Guid.NewGuid() + ".png");
        }

        [Fact]
        public void Image_by_url_of_an_image_source_is_sent_back()
        {
            var png = Png();
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // The listener answers a single request, the first image fetch below.
            Task.Run(() =>
            {
                var ctx = http.GetContext();
                ctx.Response.ContentType = "image/png";
                ctx.Response.OutputStream.Write(png, 0, png.Length);
                ctx.Response.Close();
            });
            string log;
            // The local server's prefix goes first in the imageSources setting, and web.config is
            // left unchanged.
            Site.WithSettings(c => c.Replace("imageSources=\"", "imageSources=\"http://127.0.0.1:" + port + "/;"), w => w, () =>
            {
                AssertIsPng(Request("http://127.0.0.1:" + port + "/x.png", out log));
                // Port 1 isn't in any image source, so nothing is fetched and the body comes back
                // empty.
                Assert.Empty(Request("http://127.0.0.1:1/x.png", out log));
                Assert.Contains("Requested image \"http://127.0.0.1:1/x.png\" is not in an image source.", log);
            });
            http.Stop();
        }

        [Fact]
        public void Local_file_in_an_image_source_is_sent_back_and_a_missing_one_is_logged()
        {
            var file = ImageFile();
            File.WriteAllBytes(file, Png());
            string log;
            AssertIsPng(Request(file, out log));

            Assert.Empty(Request(file + ".none", out log));
            Assert.Contains("Requested image \"" + file + ".none\" was not found.", log);
            // The first argument is read before the assignment, so the image is copied to a new
            // temp file, which file then names. Overwrite is needed because GetTempFileName has
            // already created that file.
            File.Copy(file, file = Path.GetTempFileName(), true);
            Assert.Empty(Request(file, out log));
            Assert.Contains("is not in an image source.", log);
        }

        [Fact]
        public void No_path_is_logged()
        {
            string log;
            Assert.Empty(Request(null, out log));
            Assert.Contains("\"path\" parameter not found in querystring.", log);
        }

        [Fact]
        public void Content_that_is_no_image_gives_the_error_image_and_is_logged()
        {
            var file = ImageFile();
            File.WriteAllText(file, "not an image");
            string log;
            var im = new Bitmap(new MemoryStream(Request(file, out log)));
            // The 400 by 60 image is the error image, sent in place of the content.
            Assert.Equal(new Size(400, 60), im.Size);
            Assert.Matches("Critical.*" + Path.GetFileName(file), log);
        }

        [Fact]
        public void Network_share_logs_on_as_the_configured_user()
        {
            string log;
            // A UNC path makes the page log on as the configured account first, and with no
            // Windows logon available it sends nothing.
            Assert.Empty(Request(@"\\server\share\x.png", out log));
            Assert.Contains(@"Unable to log on as WELRIRIX\imagereader: there is no Windows logon on this machine.", log);
        }
    }
}
