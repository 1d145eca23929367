using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A page that answers with an image: the inherited class generates it, this page sends it back as PNG.
    /// No image gives an empty answer.
    /// </summary>
    public abstract class ImageGenerator : Page
    {
        protected abstract void Generate(out ClientImageMap map, out Image im);

        protected override void Render(HtmlTextWriter writer)
        {
            ClientImageMap map;
            Image im;
            Generate(out map, out im);
            if (im == null)
                return;

            MemoryStream mem = new MemoryStream();
            try
            {
                im.Save(mem, ImageFormat.Png);
            }
            catch (ArgumentException ex)
            {
                // Mono reads data that is not an image without an error; the image fails only here
                ServerApplication.LogEntry("ImageGenerator.Render()", ResultSeverity.Critical, 0, Request.RawUrl + " " + ex.Message);
                GenerateErrorImage(out map, out im, ex);
                mem.SetLength(0);
                im.Save(mem, ImageFormat.Png);
            }
            im.Dispose();
            Response.ContentType = "image/png";
            mem.WriteTo(Response.OutputStream);
        }

        /// <summary>An image showing the exception's message.</summary>
        protected void GenerateErrorImage(out ClientImageMap map, out Image im, Exception ex)
        {
            map = null;
            Bitmap bmp = new Bitmap(400, 60);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9))
            {
                g.Clear(Color.White);
                g.DrawString(ex.Message, font, Brushes.Red, new RectangleF(4, 4, 392, 52));
            }
            im = bmp;
        }
    }
}
