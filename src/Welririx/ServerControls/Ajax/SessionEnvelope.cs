using System.Collections.Generic;

namespace Welririx.ServerControls.Ajax
{
    /// <summary>The applet calls of one client request and, on the way back, their results, the commands and an error.</summary>
    public class SessionEnvelope
    {
        public List<AppletCall> Calls { get; set; } = new List<AppletCall>();
        public List<string> Commands { get; set; } = new List<string>();
        public string Error { get; set; }
    }

    /// <summary>One call of an applet's method; Result is filled in on the way back.</summary>
    public class AppletCall
    {
        public string AppletId { get; set; }
        public string Moniker { get; set; }
        public string Method { get; set; }
        public object[] Arguments { get; set; }
        public string Result { get; set; }
    }
}
