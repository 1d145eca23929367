/*
 * Runs each call in the envelope in order and writes its result back on the call. A failed call
 * does not stop later ones, and the envelope's Error keeps the message of the first failure.
 */
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.ServerControls.Ajax
{
    /// <summary>Runs the applet calls of a request's envelope; what an applet's method throws propagates.</summary>
    public static class AppletManager
    {
        public static void ProcessRequest(ServerSessionContext context)
        {
            foreach (var call in context.Envelope.Calls)
            {
                VisualApplet applet;
                var ctx = new VisualContext(null, context, null, call.AppletId, call.Moniker);
                Result res = VisualApplet.InvokeEventProc(ctx, call.Method, out applet, call.Arguments);
                // FinishProcessingEvent runs only after a successful call, and + keeps the call's
                // result unless finishing fails.
                if (res.IsSuccess && applet != null)
                    res += applet.FinishProcessingEvent();
                call.Result = Converter.ResultToString(res);
                if (res.HasFailed && context.Envelope.Error == null)
                    context.Envelope.Error = res.Message;
            }
        }
    }
}
