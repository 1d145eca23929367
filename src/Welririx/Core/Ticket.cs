using System;

namespace Welririx.Core
{
    /// <summary>A viewer request's ticket: the user and provider to log in, encrypted.</summary>
    public class Ticket
    {
        public string ProviderName { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }

        public Result FromEncryptedString(string encrypted)
        {
            throw new NotSupportedException("Tickets: issue 5");
        }
    }
}
