using System;

namespace Welririx.Core
{
    public static class EMail
    {
        public enum MimeTypes { csv }

        public static string GetMimeType(string extension)
        {
            throw new NotSupportedException("Grid export: issue 4");
        }
    }
}
