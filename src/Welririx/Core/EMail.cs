/*
 * Maps a file extension to a MIME type. "csv" in any case, with or without a leading dot, gives
 * text/csv; anything else gives application/octet-stream.
 */
using System;

namespace Welririx.Core
{
    public static class EMail
    {
        public enum MimeTypes { csv }

        public static string GetMimeType(string extension)
        {
            return extension.TrimStart('.').ToLowerInvariant() == "csv" ? "text/csv" : "application/octet-stream";
        }
    }
}
