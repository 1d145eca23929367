/*
 * Runs the client's events on server-side applets. CallEventProc builds a VisualContext.
 * CreateApplet then takes the applet kept in the session under "Applet:" plus its id, or creates
 * one by reflection from the moniker's type name. InvokeEventProc picks a public method named by
 * the event, converts the client's arguments to its parameter types and invokes it. After a
 * successful event, FinishProcessingEvent keeps the applet in the session, so later events with
 * the same id reach the same instance and its in-memory state, until CleanUp removes it. Helpers
 * also log errors and show them to the client, gather preferences by page before writing them to
 * the Preferences table, and mail a report file using web.config's mail settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Reflection;
using System.Web;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Monikers;
using Welririx.Core.Prefs;

namespace Welririx.UI.Web.Controls
{
    /// <summary>Where an applet's event comes from: the page, the applet, its data and its view.</summary>
    public class VisualContext
    {
        /// <summary>
        /// ViewID and SourceViewID both start as the given view; only ViewID can be changed later,
        /// so SourceViewID keeps the view the event came from.
        /// </summary>
        public VisualContext(string source, IWelririxPage page, Applet parent, string appletId, string moniker,
            string dataSet = null, string bases = null, string viewId = null)
        {
            Page = page;
            AppletId = appletId;
            Moniker = new Moniker(moniker);
            DataSet = dataSet;
            ViewID = viewId;
            SourceViewID = viewId;
        }

        public IWelririxPage Page { get; private set; }
        public string AppletId { get; private set; }
        public Moniker Moniker { get; private set; }
        public string DataSet { get; private set; }
        public string ViewID { get; set; }
        public string SourceViewID { get; private set; }
    }

    /// <summary>A server-side part of the client: found by its moniker (the class's full name) or its id.</summary>
    public class Applet
    {
        public string Id { get; private set; }
        /// <summary>
        /// Being the runtime class's full name, this is also the name CreateApplet must receive in
        /// a moniker to create this class.
        /// </summary>
        public string Moniker { get { return GetType().FullName; } }
        public IAccessUser User { get; private set; }
        public VisualContext Context { get; private set; }

        private static string SessionKey(string id)
        {
            return "Applet:" + id;
        }

        /// <summary>The applet kept in the session under the context's applet id, else a new one of the context's moniker.</summary>
        public static Result CreateApplet(out Applet applet, IAccessUser user, VisualContext ctx)
        {
            applet = null;
            // The session is searched only when an id is given; a missing entry, or an object
            // there that is not an Applet, leads to a new instance.
            if (!string.IsNullOrEmpty(ctx.AppletId))
                applet = HttpContext.Current.Session[SessionKey(ctx.AppletId)] as Applet;
            if (applet == null)
            {
                // Asks every loaded assembly for the type name and takes the first match; a null
                // MonikerName is searched as an empty name.
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ctx.Moniker.MonikerName ?? "")).FirstOrDefault(t => t != null);
                if (type == null || !typeof(Applet).IsAssignableFrom(type))
                    return new Result(ApplicationError.APPLET_NOT_FOUND, ResultSeverity.Error, "Unknown applet " + ctx.Moniker.MonikerName);
                // The type must have a public parameterless constructor.
                applet = (Applet)Activator.CreateInstance(type);
                // A new applet reuses the client's id when one was sent; otherwise it gets the
                // type's short name, a colon and a 32-digit GUID.
                applet.Id = string.IsNullOrEmpty(ctx.AppletId) ? type.Name + ":" + Guid.NewGuid().ToString("N") : ctx.AppletId;
            }
            // User and context are set on every call, including for an applet taken from the
            // session, so they always describe the current request.
            applet.User = user;
            applet.Context = ctx;
            return Result.Success;
        }

        /// <summary>Keeps the applet in the session for the client's later events.</summary>
        protected void Keep()
        {
            HttpContext.Current.Session[SessionKey(Id)] = this;
        }

        /// <summary>Drops the applet from the session.</summary>
        public virtual Result CleanUp()
        {
            HttpContext.Current.Session.Remove(SessionKey(Id));
            return Result.Success;
        }
    }

    /// <summary>An applet that has a view: it answers the client's events with commands.</summary>
    public class VisualApplet : Applet
    {
        public IWelririxPage Page { get { return Context.Page; } }

        public Result AddCommand(Command cmd)
        {
            return Page.AddCommand(cmd);
        }

        /// <summary>The value of the client's DATA item of that name, or null.</summary>
        public string GetDataValue(string name)
        {
            if (string.IsNullOrEmpty(Context.DataSet))
                return null;
            // With no resolver, a DTD or external entity named in the data is not fetched.
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(Context.DataSet);
            // Takes the first ITEM element anywhere in the data whose name attribute matches;
            // InnerText joins all the text inside it.
            var node = doc.SelectSingleNode(string.Format("//ITEM[@name='{0}']", name));
            return node == null ? null : node.InnerText;
        }

        public virtual Result FinishProcessingEvent()
        {
            Keep();
            return Result.Success;
        }

        public static Result CallEventProc(string appletId, string moniker, string function, string dataSet, string bases,
            IWelririxPage page, string viewId, params object[] args)
        {
            VisualApplet applet;
            var ctx = new VisualContext(null, page, null, appletId, moniker, dataSet, bases, viewId);
            Result res = CallEventProc(ctx, function, null, out applet, args);
            // The applet is kept only when the event succeeded, so a failed event on a new applet
            // leaves nothing in the session.
            if (res.IsSuccess && applet != null)
                res += applet.FinishProcessingEvent();
            return res;
        }

        /// <summary>Calls the applet's public method named by the event with the given arguments; gives its Result.</summary>
        public static Result CallEventProc(VisualContext ctx, string function, object sender, out VisualApplet applet, params object[] args)
        {
            applet = null;
            try
            {
                return InvokeEventProc(ctx, function, out applet, args);
            }
            catch (TargetInvocationException ex)
            {
                // Only exceptions thrown by the invoked method arrive wrapped in
                // TargetInvocationException. A ResultException gives back its own Result; any
                // other becomes an error numbered -1. Errors raised while converting arguments are
                // not caught here.
                var rex = ex.InnerException as ResultException;
                return rex != null ? rex.Result : new Result(-1, ResultSeverity.Error, ex.InnerException);
            }
        }

        /// <summary>As CallEventProc, but what the method throws comes out wrapped in a TargetInvocationException.</summary>
        public static Result InvokeEventProc(VisualContext ctx, string function, out VisualApplet applet, params object[] args)
        {
            Applet a;
            applet = null;
            args = args ?? new object[0];
            // The applet runs as the page's current user.
            Result res = CreateApplet(out a, ctx.Page.CurrentUser, ctx);
            if (res.HasFailed)
                return res;
            applet = a as VisualApplet;
            // Takes a public method with the event's name and at least as many parameters as there
            // are arguments; GetMethods returns methods in no fixed order, so with several
            // candidates the code does not define which one wins.
            MethodInfo method = a.GetType().GetMethods().FirstOrDefault(m => m.Name == function && m.GetParameters().Length >= args.Length);
            if (applet == null || method == null)
                return new Result(ApplicationError.APPLET_NOT_FOUND, ResultSeverity.Error, string.Format("Applet {0} has no event {1}", a.Moniker, function));

            ParameterInfo[] pars = method.GetParameters();
            var values = new object[pars.Length];
            for (int i = 0; i < pars.Length; i++)
            {
                Type type = pars[i].ParameterType;
                // Parameters beyond the arguments take their default value or null: for
                // Save(string a, int b = 5) called with ("x"), the values are ("x", 5).
                if (i >= args.Length)
                    values[i] = pars[i].HasDefaultValue ? pars[i].DefaultValue : null;
                else if (args[i] == null || type.IsInstanceOfType(args[i]))
                    values[i] = args[i];
                else if (type.IsArray && args[i] is ICollection)
                {
                    // A collection passed to an array parameter is copied item by item with
                    // conversion, so a list holding "1" and "2" becomes an int[] of 1 and 2.
                    object[] items = ((ICollection)args[i]).Cast<object>().ToArray();
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int j = 0; j < items.Length; j++)
                        array.SetValue(Convert.ChangeType(items[j], type.GetElementType()), j);
                    values[i] = array;
                }
                else
                    values[i] = Convert.ChangeType(args[i], type);
            }
            // A method that returns no Result, a void one for example, counts as success.
            return method.Invoke(a, values) as Result ?? Result.Success;
        }

        public static void OpenErrorBox(Result res, IWelririxPage page)
        {
            OpenErrorBox(res, null, page);
        }

        public static void OpenErrorBox(Result res, string message, IWelririxPage page)
        {
            // A message is placed before the result's text: "Save failed" gives "Save failed "
            // followed by the result's message.
            string text = string.IsNullOrEmpty(message) ? res.Message : message + " " + res.Message;
            ServerApplication.LogEntry("VisualApplet.OpenErrorBox", res.Severity, res.Number, text);
            page.AddCommand(new CmdShowErrorMessage("Error", text));
        }

        public static void OpenErrorBox(Exception ex, IWelririxPage page)
        {
            OpenErrorBox(ex, null, page, false);
        }

        public static void OpenErrorBox(Exception ex, string message, IWelririxPage page, bool showDetails)
        {
            // showDetails sends the exception's full ToString text, stack trace included, instead
            // of just its message; the result's number is -1.
            OpenErrorBox(new Result(-1, ResultSeverity.Error, showDetails ? ex.ToString() : ex.Message), message, page);
        }

        /// <summary>
        /// Preferences gathered by page name; they live on the applet instance, so they last
        /// between events only while the applet is kept in the session.
        /// </summary>
        private readonly Dictionary<string, PreferenceSet> m_Preferences = new Dictionary<string, PreferenceSet>();

        /// <summary>The preference of the client's PREF element (id, type, its text); leaves the reader on the element's end.</summary>
        public Result CreatePreferenceSet(XmlTextReader req, ref PreferenceSet prefs)
        {
            // Any set passed in is replaced by one with a single entry under the element's id. An
            // empty element gives the value "".
            prefs = new PreferenceSet();
            prefs.Add(req.GetAttribute("id"), new JSONObject().Add("type", req.GetAttribute("type")).Add("value", req.IsEmptyElement ? "" : req.ReadString()));
            return Result.Success;
        }

        /// <summary>Keeps the preferences for the page, over those kept before under the same ids.</summary>
        public void SavePreference(string page, PreferenceSet prefs)
        {
            PreferenceSet kept;
            if (!m_Preferences.TryGetValue(page, out kept))
                m_Preferences[page] = kept = new PreferenceSet();
            // Later values overwrite those under the same id; other ids already kept stay.
            foreach (var p in prefs)
                kept[p.Key] = p.Value;
        }

        /// <summary>Saves the kept preferences for the user: a Preferences row a page.</summary>
        public Result SavePreferences()
        {
            // Writes one row a page with the set's text as Data. The kept preferences are not
            // cleared, so a later call writes them again.
            foreach (var p in m_Preferences)
                User.UsersDefaultProvider.Execute("INSERT OR REPLACE INTO Preferences (UserName, Moniker, Page, Data) VALUES (@p0, @p1, @p2, @p3)",
                    User.UserName, Moniker, p.Key, p.Value.ToString());
            return Result.Success;
        }

        /// <summary>Mails the report file by web.config's mail settings (read here: Mono's SmtpClient takes only the sender from them); a relative pickup folder is under the web root.</summary>
        public static Result SendErrorMessage(string to, string title, string detail, string file, string comments)
        {
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new SmtpClient())
            using (var mail = new MailMessage())
            {
                // Only for pickup-directory delivery are the method and folder copied to the
                // client. Path.Combine leaves an absolute folder unchanged, and CreateDirectory
                // makes the folder if it is missing.
                if (smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.DeliveryMethod = smtp.DeliveryMethod;
                    client.PickupDirectoryLocation = Path.Combine(ServerApplication.Path, smtp.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                mail.From = new MailAddress(smtp.From);
                mail.To.Add(to);
                mail.Subject = title;
                // The body is the comments, a blank line, then the detail.
                mail.Body = comments + Environment.NewLine + Environment.NewLine + detail;
                // The file is attached by its path; disposing the message at the end of the using
                // block also disposes its attachments.
                mail.Attachments.Add(new Attachment(file));
                client.Send(mail);
            }
            return Result.Success;
        }
    }
}
