/*
 * Serves the client's postback requests. Each request posts an XML command string in a hidden
 * field. Page_Load checks for errors, deep links and login, then hands that string to
 * ProcessRequest, or uses the query string when nothing was posted. ProcessRequest dispatches each
 * element to the grid, preference, error-report, ping and event handlers. Those handlers answer by
 * queuing Command objects into one CommandContainer that is added to the page's form. OnPreRender
 * adds the client setup script and reorders the queue before rendering. Session keys for the last
 * request window, the last ping window and the last request time tie request tracking to the
 * inactivity logic in ProcessPing, PingTracker and CheckInactivity.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Configuration;
using Welririx.Core.Security;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.ConfigurationNew.Derived.Monikers;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Converter = Welririx.Core.Converter;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// Holds per-request state only: the command container, the tree-command group, the rule
	/// context and the DATA and BASES fragments are instance fields that start empty on each
	/// request. The autocomplete settings and the ping interval are static and shared by every
	/// request.
	/// </summary>
	public class CBlock : System.Web.UI.Page, IWelririxPage
	{
		/// <summary>
		/// The posted value of this hidden field is the client's XML request, read through
		/// ClientData. An empty value means a plain navigation driven by the query string.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField	m_RequestData = null;
		/// <summary>
		/// RequestIndex increments this counter on each Page_Load. View state is off, so the posted
		/// value is the counter's only carrier between requests.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField RequestCounter = null;
		/// <summary>
		/// Identifies this client block. A new GUID is written on the first, non-postback load, and
		/// later posts carry it back.
		/// </summary>
		protected HiddenField EbCBlockId;

		/// <summary>
		/// SetUpCommands creates this container. AddInitCommand, the tree branch of AddCommand and
		/// OnPreRender use the field directly rather than the Commands property, so SetUpCommands
		/// must have run first; Page_Load runs it early.
		/// </summary>
		private CommandContainer				m_Commands		= null;
		/// <summary>
		/// One group collects every CmdTreeCommand queued in this request. It is created on the
		/// first tree command and added to m_Commands once.
		/// </summary>
		private CmdMultipleTreeCommands	m_TreeCommands	= null;
		private Hashtable						m_AppletCache	= null;
		private int m_ViewWidth = 0;
		private int m_ViewHeight = 0;
		private int m_WindowWidth = 0;
		private int m_WindowHeight = 0;
		private string m_ViewPage = null;
		/// <summary>
		/// Set only while ProcessEvent runs an event. During that call ViewId, SourceViewId and
		/// PrimaryAppletMoniker report the event's context; at other times they fall back to stored
		/// values.
		/// </summary>
		private VisualContext					m_RuleContext	= null;
		/// <summary>
		/// Set when the configuration cannot be read or when a close-window command is queued.
		/// OnPreRender then skips building the SetAppPath script.
		/// </summary>
		private bool m_IsClosing = false;
		/// <summary>
		/// Raw outer XML of the DATA and BASES elements. ProcessEvent passes whatever has been read
		/// so far, so these elements take effect only when they come before EVENT in the request.
		/// </summary>
		private string m_Data = null;
		private string m_Bases = null;

		private const string mc_GridStateType = "Welririx.UI.Web.Controls.GridState";
        /// <summary>
        /// Ping interval in minutes. The static constructor replaces the readonly initializer's
        /// value with GetPingInterval's result, which never exceeds MaxPingInterval.
        /// </summary>
        private const int MaxPingInterval = 5;
        private static readonly int m_PingInterval = MaxPingInterval;

		[Browsable(false)]
		public IAccessUser CurrentUser
		{
			// Returns null when no user is stored in session. Callers that dereference it rely on
			// a login having already happened.
			get { return (IAccessUser) Session[SessionConstants.CurrentUser]; }
		}

		[Browsable(false)]
		protected HtmlForm Form
		{
			get
			{
				// Scans only the page's direct child controls and returns the first HtmlForm
				// found. It returns null when the form is nested deeper or absent. SetUpCommands
				// adds the command container to this form.
				HtmlForm form = null;
				foreach (Object o in Controls)
				{
					form = o as HtmlForm;
					if (form != null)
						break;
				}
				return form;
			}
		}

		[Browsable(false)]
		public virtual Hashtable AppletCache
		{
			get
			{
				// Created on first read. It lives on this page instance, so its entries last only
				// as long as the object serving the current request.
				if (m_AppletCache == null)
				{
					m_AppletCache = new Hashtable();
				}
				return m_AppletCache;
			}
		}

		/// <summary>
		/// Appends "images/" to BasePath, so a BasePath of "/app/" gives "/app/images/".
		/// </summary>
		[Browsable(false)]
		public string ImagePath { get { return BasePath + "images/"; } }

		[Browsable(false)]
		public string BasePath { get { return Welririx.UI.Web.Controls.Page.UserSessionDefaultPath(Session, Context); } }

		public bool IsClean { get; set; }

		public int ViewWidth
		{
			get { return m_ViewWidth; }
			set { m_ViewWidth = value; }
		}
		public int ViewHeight
		{
			get { return m_ViewHeight; }
			set { m_ViewHeight = value; }
		}
		public int WindowWidth
		{
			get { return m_WindowWidth; }
			set { m_WindowWidth = value; }
		}
		public int WindowHeight
		{
			get { return m_WindowHeight; }
			set { m_WindowHeight = value; }
		}
		/// <summary>
		/// Creates the container on first read, so callers that go through this property never see
		/// null. After ClearAllCommands, the next read builds and attaches a fresh container.
		/// </summary>
		public CommandContainer Commands
		{
			get
			{
				if (m_Commands == null)
				{
					SetUpCommands();
				}
				return m_Commands;
			}
		}
		public string ClientData { get { return m_RequestData.Value; } }

		public string CBlockId { get { return EbCBlockId.Value; } }

		private Renderer _render = new Renderer();
		private string _viewId = String.Empty;
		private string _sourceViewId = String.Empty;

		/// <summary>
		/// A missing or empty posted value counts as 0, so the first load stores 1. Int32.Parse
		/// throws if the field holds non-numeric text.
		/// </summary>
		private int RequestIndex
		{
			get
			{
				if (RequestCounter.Value == null || RequestCounter.Value == String.Empty)
				{
					return 0;
				}
				return Int32.Parse(RequestCounter.Value);
			}
			set { RequestCounter.Value = value.ToString(); }
		}
		public string PrimaryAppletMoniker
		{
			get
			{
				if (m_RuleContext != null)
					return m_RuleContext.Moniker.MonikerName;
				else
					return String.Empty;
			}
		}
		public Welririx8Config.RuntimeModes RunMode { get { return ServerApplication.SysConfig.RuntimeMode; } }
		public string ViewPage { get { return m_ViewPage; } }

        /// <summary>
        /// Always reports false, and assignments are ignored.
        /// </summary>
        public bool ContainsSwappableItems { get { return false; } set { } }

		/// <summary>
		/// Runs once per AppDomain. _autoCompleteSettings is declared further down, but its static
		/// initializer runs before this body, so the Add chain finds a live object. Moniker,
		/// property, IsCodeDefinition, inputs and display are empty defaults that OnPreRender hands
		/// to every page.
		/// </summary>
		static CBlock()
		{
			//load the autocomplete settings
			AutoCompleteConfig config = Welririx.Core.ServerApplication.ConfigContext.GetConfig("AUTOCOMPLETE") as AutoCompleteConfig;
			_autoCompleteSettings.Add("url", config.Config.ServiceUrl)
								 .Add("minChars", config.Config.MinChars)
								 .Add("maxResults", config.Config.MaxResults)
								 .Add("moniker", "")
								 .Add("property", "")
								 .Add("IsCodeDefinition", false)
								 .Add("inputs", new JSONArray())
								 .Add("display", "");

			// The readonly field may be assigned here because static constructors can set static
			// readonly fields.
			m_PingInterval = GetPingInterval();
		}

		/// <summary>
		/// Reading this while an event runs copies the context's ViewID into _viewId. The value
		/// therefore stays available after ProcessEvent clears m_RuleContext.
		/// </summary>
		public string ViewId
		{
			get
			{
				if (m_RuleContext != null)
					_viewId = m_RuleContext.ViewID;
				return _viewId;
			}
			set { _viewId = value; }
		}
		public string SourceViewId
		{
			get
			{
				if (m_RuleContext != null)
					_sourceViewId = m_RuleContext.SourceViewID;
				return _sourceViewId;
			}
			set { _sourceViewId = value; }
		}
		/// <summary>
		/// Both properties throw on every call, so shared code that takes an IWelririxPage must not
		/// use them on this page.
		/// </summary>
		public string ParentViewId { get { throw new NotSupportedException("ParentViewId is not supported on postback."); } }
        public ScriptManager ScriptMgr { get { throw new NotSupportedException("Script Manager not supported on postback."); } }

		public string DataValues
		{
			get { return m_Data; }
			set { m_Data = value; }
		}
		public string BaseApplets { get { return m_Bases; } }

		private static readonly JSONObject _autoCompleteSettings = new JSONObject();
		public CBlock()
		{
			// Any state this page needs across posts travels in the hidden fields and the request
			// XML instead.
			EnableViewState = false; //don't even think about it.
		}

		/// <summary>
		/// Example: a 20-minute session timeout gives 5, and a 3-minute timeout gives 3.
		/// Convert.ToInt32 rounds the timeout to whole minutes, so a 90-second timeout gives 2.
		/// </summary>
		private static int GetPingInterval()
		{
			// Find the session timeout
			var sessionSection = (SessionStateSection)ConfigurationManager.GetSection("system.web/sessionState");
			int sessionTimeout = Convert.ToInt32(sessionSection.Timeout.TotalMinutes);

			// We'll ping at the lesser of the session timeout, or the max ping interval
			if (sessionTimeout < MaxPingInterval)
				return sessionTimeout;
			return MaxPingInterval;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only the first GET assigns the block id; postbacks keep the posted value.
			if (!IsPostBack)
				EbCBlockId.Value = Guid.NewGuid().ToString();

			// The counter is incremented before any error check, so it advances even when the
			// request later fails.
			RequestIndex++;
			DateTime start = DateTime.Now;

			string err;
			// Reading ErrorAddress forces the system configuration to load. If that fails, an
			// error box is shown and the page is marked as closing, so the rest of Page_Load is
			// skipped.
			try
			{
				string error = ServerApplication.SysConfig.ErrorAddress;
			}
			catch (Exception ex)
			{
				err = "Error reading Welririx8 config file(s). Running the configuration editor may help to identify the source of this error. - ";
				VisualApplet.OpenErrorBox(ex, err, this, false);
				m_IsClosing = true;
			}

			if (!m_IsClosing)
			{
				// A session flagged invalid ends the user's session. The user name and the Windows
				// name are captured before Logout and Session.Clear, then passed to the login
				// applet's InitView.
				var isInvalidSession = false;
				if (Session["InvalidSession"] != null)
					isInvalidSession = (bool) Session["InvalidSession"];
				if (isInvalidSession)
				{
					var windowsUser = string.Empty;
					var userName = CurrentUser.UserName;
					CurrentUser.GetWindowsNameForValidUser(ref windowsUser);
					CurrentUser.Logout(Identity.CurrentUser, Session.SessionID, true);
					Session.Clear();

					ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.Error, 476, "Return to Login - Session is invalid");
					VisualApplet.CallEventProc(null, "Welririx.Login.LoginApplet", "InitView", null, null, this, null, userName, windowsUser);
					return;
				}

				string forceLogin = null;

				try
				{
					// The container must exist before any check below queues a command.
					SetUpCommands();
					Result res = Result.Success;
					// An application-level error stored in Application state takes over the
					// request, and only its error box is produced.
					if (!CheckForApplicationErrors())
					{
						CheckForSessionInitErrors();
						// CheckForAutoForward returns false for a monk deep link that carries no
						// posted XML; it has already opened the applet for that link. The login
						// and dispatch block below is then skipped.
						if (CheckForAutoForward(ref res))
						{
							bool continueClientRequest;
							res += CheckForLogin(out continueClientRequest);
							// When login is not established, only a request starting with <SEM is
							// still processed. A PING, a DefaultLogOff request or any other text
							// not starting with <CLRUSR opens the login applet, each with
							// different extra arguments.
							if (continueClientRequest)
							{
								// With no posted XML, the query string decides. A view key
								// navigates to that view. No keys at all, or a LogicalId, opens
								// the home page. A dashboardId opens the home page with that
								// dashboard, and forceLogin opens the login applet.
								if (ClientData != null && ClientData.Length > 0)
								{
									// The logged text passes through RemovePasswordClientData, and
									// the request length is given as the entry's number.
									ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.CallTrace, ClientData.Length, RemovePasswordClientData(ClientData));
									res += ProcessRequest(ClientData);
								}
								else
								{
									string view = Request.QueryString["view"];
									string moniker = Request.QueryString["monk"];
									string applet = Request.QueryString["apid"];
									string viewid = Request.QueryString["vid"];
									string dashBoardId = Request.QueryString["dashboardId"];
									forceLogin = Request.QueryString["forceLogin"];
									if (view != null && view.Length > 0)
										res += AddCommand(new CmdNavigateView(view, moniker, applet, viewid));
									else if (Request.QueryString.Count == 0 || Request.QueryString.ToString().Contains("LogicalId="))
										res += VisualApplet.CallEventProc(
											null,
											"Welririx.Home.HomePageApplet",
											"InitView",
											null,
											null,
											this,
											null);
									else if (dashBoardId != null && dashBoardId.Length > 0)
										res += VisualApplet.CallEventProc(
											null,
											"Welririx.Home.HomePageApplet",
											"InitView",
											null,
											null,
											this,
											null,
											new object[] { dashBoardId });
									else if (forceLogin != null)
									{
										ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.CallTrace, 539, "Return to Login - Forced login");
										res += VisualApplet.CallEventProc(
											null,
											"Welririx.Login.LoginApplet",
											"InitView",
											null,
											null,
											this,
											null);
									}
								}
							}
							else if (ClientData != null && ClientData.StartsWith("<SEM"))
								res += ProcessRequest(ClientData);
							else if (ClientData.StartsWith("<PING"))
							{
								{
									ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.CallTrace, 561, "Return to Login - Display Message");
									res += VisualApplet.CallEventProc(
										null,
										"Welririx.Login.LoginApplet",
										"InitView",
										null,
										null,
										this,
										null,
										true);
								}
							}
							else if (ClientData != null && ClientData.IndexOf("DefaultLogOff") > -1)
							{
								ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.CallTrace, 570, "Return to Login");
								res += VisualApplet.CallEventProc(
									null,
									"Welririx.Login.LoginApplet",
									"InitView",
									null,
									null,
									this,
									null,
									42);
							}
							else if (!ClientData.StartsWith("<CLRUSR"))
							{
								// A null request text is logged at Error severity. A present one
								// is logged only as a trace carrying its length.
								ResultSeverity severity = ResultSeverity.Error;
								string msg = "";
								if (ClientData != null)
								{
									msg += "Return to Login " + ClientData.Length.ToString();
									severity = ResultSeverity.CallTrace;
								}
								else
									msg += "Return to Login - Request Text is null";
								ServerApplication.LogEntry(this.GetType().BaseType.Name, severity, 575, msg);
								res += VisualApplet.CallEventProc(
									null,
									"Welririx.Login.LoginApplet",
									"InitView",
									null,
									null,
									this,
									null);
							}
						}
					}

					if (res.HasFailed)
					{ //Only display the error box when we're not able to propagate the error through redirects.
						if ((Request.QueryString["view"] == null) || !Request.QueryString["view"].EndsWith("Error.aspx"))
							VisualApplet.OpenErrorBox(res, this);
						else
							throw new ResultException(res);
					}
					// The status command is queued on every request that gets this far, including
					// ones whose result failed without throwing.
					AddCommand(new CmdSetStatus(AssemblyReflector.GetExecutingAssemblyReflector().Copyright));
					ServerApplication.LogEntry(this.GetType().BaseType.Name, ResultSeverity.CallTrace, ClientData.Length, string.Format("Finished Request time({0} sec)", ((DateTime.Now - start).TotalSeconds)));
				}
				catch (Exception ex)
				{
					// Follows the same rule as for failed results: an exception is shown in an
					// error box unless the view already targets Error.aspx, in which case it
					// propagates to the caller.
					if ((Request.QueryString["view"] == null) || !Request.QueryString["view"].EndsWith("Error.aspx"))
						VisualApplet.OpenErrorBox(ex, this);
					else
						throw;
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			try
			{
				if (!m_IsClosing)
				{
					// Adds a slash unless the path already ends with one or with a double quote,
					// so "/app" becomes "/app/".
					string path = Request.ApplicationPath;
					if (!path.EndsWith("/") && !path.EndsWith("\""))
						path += "/";

					var culture = ServerApplication.SysConfig.Culture;

					// Joins area, a space, prefix, suffix, a space and extension. With patterns
					// "(###)", "###", "-####" and "x####" the client receives "(###) ###-####
					// x####".
					string phone = ServerApplication.SysConfig.Config.CultureInfo.PhoneAreaPattern
						+ " "
						+ ServerApplication.SysConfig.Config.CultureInfo.PhonePrefixPattern
						+ ServerApplication.SysConfig.Config.CultureInfo.PhoneSuffixPattern
						+ " "
						+ ServerApplication.SysConfig.Config.CultureInfo.PhoneExtensionPattern;

					// Everything the client script needs at startup travels in one JSON object
					// passed to SetAppPath. easeOfUse holds user preferences only when a user with
					// preferences exists, plus the theme when GetTheme finds one.
					var data = new JSONObject();

					var locale = new JSONObject();
					locale.Add("name", culture.Name)
						.Add("date", ServerApplication.SysConfig.Config.CultureInfo.ShortDatePattern)
						.Add("time", ServerApplication.SysConfig.Config.CultureInfo.ShortTimePattern)
						.Add("phone", phone)
						.Add("currencyDecimalSeperator", culture.NumberFormat.CurrencyDecimalSeparator)
						.Add("currencyGroupSeparator", culture.NumberFormat.CurrencyGroupSeparator)
						.Add("currencySymbol", culture.NumberFormat.CurrencySymbol)
						.Add("numberDecimalSeparator", culture.NumberFormat.NumberDecimalSeparator)
						.Add("numberGroupSeparator", culture.NumberFormat.NumberGroupSeparator);

					var easeOfUse = new JSONObject();
					var theme = GetTheme();

					if (CurrentUser != null && CurrentUser.Preferences != null)
					{
						Welririx.Core.Prefs.UserPreferences p = CurrentUser.Preferences;
						easeOfUse.Add("disableTooltips", p.DisableTooltips)
									.Add("hideHeader", p.HeaderHidden)
									.Add("hideMenu", p.MenuCollapse)
									.Add("openNewWindow", p.OpenNewWindows)
									.Add("showDeveloperTools", p.ShowDeveloperTools);
					}
					if (!String.IsNullOrWhiteSpace(theme))
						easeOfUse.Add("theme", theme);

					data.Add("path", path)
						.Add("deep", ServerApplication.IsPagePathDeep)
						.Add("locale", locale)
						.Add("easeOfUse", easeOfUse)
						.Add("aspnet_client", BasePath)
						.Add("autoCompleteSettings", _autoCompleteSettings)
						.Add("targetViewId", ViewId)
						.Add("isContextPublishingEnabled", ServerApplication.SysConfig.IsContextPublishingEnabled)
						.Add("runtimeMode", ServerApplication.SysConfig.RuntimeMode)
						.Add("agencyId", ServerApplication.SysConfig.AgencyID)
						.Add("pingInterval", m_PingInterval);

					// Queued only when the page is not closing.
					AddCommand(new CmdRenderViewIndependentScript(string.Format("SetAppPath({0});", data.ToString())));
				}

				// List.Remove drops the first occurrence of an item. Adding each close delegate at
				// the end and then removing it therefore moves it behind every other command
				// queued so far.
				var runCloseDelegate = m_Commands.Items.FindAll(cmd => cmd.GetType() == typeof(CmdRunCloseDelegate));
				foreach (var cmd in runCloseDelegate)
				{
					//Moves the RunCloseDelegate at the end of the command items list
					m_Commands.Items.Add(cmd);
					m_Commands.Items.Remove(cmd);
				}

				// CmdFinish is added after the close delegates move, so it ends the list. The
				// user-warnings command is then inserted at index 0, ahead of everything else.
				AddCommand(new CmdFinish());

				//This is passed back to the client to display any user warnings as a messagebox
				m_Commands.Items.Insert(0, new CmdShowUserWarnings());
				base.OnPreRender(e);
			}
			catch (Exception ex)
			{
				VisualApplet.OpenErrorBox(ex, this);
			}
		}

		/// <summary>
		/// The user's own theme wins. Otherwise the Package of the configured default theme is
		/// used, but only when DefaultTheme is non-blank. When neither gives a value the result is
		/// an empty string, and OnPreRender then leaves theme out.
		/// </summary>
		private string GetTheme()
		{
			var theme = string.Empty;
			if (CurrentUser != null && CurrentUser.Preferences != null)
			{
				var prefs = CurrentUser.Preferences;
				theme = prefs.Theme;
			}
			if (string.IsNullOrWhiteSpace(theme))
			{
				var themesConfig = ServerApplication.SysConfig.Config.RuntimeFlags.Themes;
				if (themesConfig != null)
				{
					var defaultTheme = themesConfig.DefaultTheme;
					if (!string.IsNullOrWhiteSpace(defaultTheme))
					{
						theme = themesConfig.GetDefaultTheme().Package;
					}
				}
			}
			return theme;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The user's default provider connection is closed only after the page output has been
			// written.
			base.Render(writer);

			//Note: The way .NET renders moves the close connection before the command strings...
			if (CurrentUser != null)
			{
				Result res = CurrentUser.UsersDefaultProvider.CloseConnection();
				//This should not ever be called but it will return an error if the DBProvider.Close() is called inside the client transcation
				if (res.HasFailed)
				{
					// When the close fails, the queued commands are discarded. OpenErrorBox runs,
					// and whatever m_Commands then holds is written again in a SCRIPT block after
					// the page output.
					m_Commands.Items.Clear();
					VisualApplet.OpenErrorBox(res, this);
					writer.WriteLine("<SCRIPT>");
					foreach (WebControl c in m_Commands.Items)
					{
						c.RenderControl(writer);
					}
					writer.WriteLine("</SCRIPT>");
				}
			}
		}

		/// <summary>
		/// Handles one PING element. A ping that lacks session tracking data is ignored. A new
		/// session, or a ping flagged inactive, logs the user out. A ping from a non-active applet
		/// is checked only in the cases CheckPingRequestForNonActiveApplet allows, and a ping from
		/// the active applet goes through CheckInactivity. Any exception is turned into a Severe
		/// result instead of propagating.
		/// </summary>
		private Result ProcessPing(XmlTextReader req)
		{
			Result res = Result.Success;

            bool continueRequest = true;
			try
			{
                PingTracker tracker = new PingTracker(req, this.Page.Session, m_PingInterval);
                if (tracker.IsValidRequest)
                {
                    //Keep the last request time current for applets that should not prompt for inactivity
                    if (!tracker.AppletAllowsInactivityPrompts())
                        Page.Session[SessionConstants.LastRequestDateTime] = DateTime.Now;

                    if (Session.IsNewSession || tracker.ForceLogout)
                    {
                        res += InactivityLogout(tracker.AppletMoniker, tracker.AppletIdentifier);
                        continueRequest = false;
                    }
                    else if (!tracker.SameAppletAsLastRequest)
                    {
                        //This is the ping for an applet who is not the currently active applet.
                        //so we need to determine if it's worth checking and prompting the user.
                        if (tracker.SameAppletAsLastPing && tracker.CheckPingRequestForNonActiveApplet())
                        {
                            res += CheckInactivity(tracker, out continueRequest);
                        }
                    }
                    else
                    {
                        //Send the next message based on the inactiveness of the page
                        res = CheckInactivity(tracker, out continueRequest);
                    }

                    //Update the signoff while the user is still active.
                    if (continueRequest)
                        AuditUser();
                }
				//Move onto the next element so the normal request processing will not break
				req.Read();
			}
			catch (Exception ex)
			{
				res += new Result(ApplicationError.ARB_NULL_NODE_ERROR, ResultSeverity.Severe, ex.Message + "in ProcessPing");
			}

			return res;
		}

        /// <summary>
        /// Snapshot of one ping. It holds the apid, monk, active and modal attributes from the
        /// element, plus the last request window, last ping window and last request time read from
        /// session when it is built; later session writes are not seen.
        /// </summary>
        private class PingTracker
        {
            internal string AppletMoniker { get; private set; }
            internal string AppletIdentifier { get; private set; }

            private bool _remainActive;
            private bool _modal;
            private int _pingInterval;
            private string _lastWindowIdentifier;
            private string _lastPingIdentifier;
            private DateTime? _lastRequestTime;
            HttpSessionState _session;
            
            #region Public Properties
            
            internal bool ForceLogout
            {
                // A missing or unparseable active attribute counts as true, so only an explicit
                // false forces logout.
                get { return !_remainActive; }
            }
            internal bool SameAppletAsLastRequest
            {
                get { return _lastWindowIdentifier == AppletIdentifier; }
            }
            internal bool SameAppletAsLastPing
            {
                get { return _lastPingIdentifier == AppletIdentifier; }
            }
            /// <summary>
            /// Whole minutes since the last request, rounded to nearest by Convert.ToInt32, so 19.5
            /// becomes 20 and 18.5 becomes 18. It throws when no request time was stored, which is
            /// why ProcessPing checks IsValidRequest first.
            /// </summary>
            internal int MinutesSinceLastRequest
            {
                get
                {
                    double diff = (DateTime.Now - _lastRequestTime.Value).TotalMinutes;
                    return Convert.ToInt32(diff);
                }
            }

            /// <summary>
            /// Looks one ping interval ahead. Example: with a 5-minute interval, a 20-minute
            /// session timeout and a last request 16 minutes ago, the check time is 21 minutes
            /// after that request. Since 21 &gt;= 20, the prompt comes on this ping rather than the
            /// next one.
            /// </summary>
            internal bool ShouldPromptForLogout()
            {
                var checkTime = DateTime.Now.AddMinutes(_pingInterval);
                var diff = (checkTime - _lastRequestTime.Value).TotalMinutes;
                return diff >= _session.Timeout;
            }

            #endregion

            public PingTracker(XmlTextReader req, HttpSessionState session, int pingInterval)
            {
                AppletIdentifier = req.GetAttribute("apid");
                AppletMoniker = req.GetAttribute("monk");
                _session = session;
                _pingInterval = pingInterval;

                // Defaults: active is true and modal is false when the attribute is missing or not
                // a boolean.
                if (!Boolean.TryParse(req.GetAttribute("active"), out _remainActive))
                    _remainActive = true;
                if (!Boolean.TryParse(req.GetAttribute("modal"), out _modal))
                    _modal = false;

                _lastWindowIdentifier = (string)_session[SessionConstants.LastRequestWindowID];
                _lastPingIdentifier = (string)_session[SessionConstants.LastPingWindowID];
                _lastRequestTime = (DateTime?)_session[SessionConstants.LastRequestDateTime];
            }

            //If we don't have anything in our session variables, then we aren't able to process the request
            internal bool IsValidRequest
            {
                get { return _lastWindowIdentifier != null && _lastPingIdentifier != null && _lastRequestTime.HasValue; }
            }

            /// <summary>
            /// A non-active applet's ping is worth checking in three cases: the applet is modal,
            /// its id contains MyWelririxApplet, or the last request came from the inactivity
            /// message or grid map coordinator applet.
            /// </summary>
            internal bool CheckPingRequestForNonActiveApplet()
            {

                //If this is a modal applet, then we want to check the message
                if (_modal)
                    return true;

                //If this is the active WelririxApplet or one of the applets with a text box only send you 
                //the applet identifier that it wants to use, in an odd case it could be sent from WelririxApplet
                if (AppletIdentifier.IndexOf("MyWelririxApplet") > -1)
                    return true;

                if (_lastWindowIdentifier.Contains("InactivityMessageApplet") ||
                    _lastWindowIdentifier.Contains("GridMapCoordinatorApplet"))
                    return true;

                return false;
            }
            internal bool AppletAllowsInactivityPrompts()
            {
                // The page editor is the one moniker that returns false. For it, ProcessPing
                // refreshes LastRequestDateTime on every ping, so its users are not prompted while
                // editing.
                return AppletMoniker != "Welririx.Content.Editor.PageEditorApplet";
            }
        }

        /// <summary>
        /// isActive starts true. It turns false when the inactivity message applet is opened or the
        /// user is logged out, and ProcessPing then skips AuditUser.
        /// </summary>
        private Result CheckInactivity(PingTracker tracker, out bool isActive)
        {
            Result res = Result.Success;
            isActive = true;

            // Are we close to the session timeout?
            if (tracker.ShouldPromptForLogout())
            {
                // Ask if client wants to keep the session alive
                isActive = false;

                res += VisualApplet.CallEventProc(null, "Welririx.Login.InactivityMessageApplet", "InitView"
                                                    , null, null, this, null); 
            }
            else if (tracker.MinutesSinceLastRequest >= Session.Timeout)
            {
                isActive = false;
                res += InactivityLogout(tracker.AppletMoniker, tracker.AppletIdentifier);
            }

            return res;
        }

        /// <summary>
        /// Session.Clear runs even when Logout fails. The login applet is opened, with a true flag,
        /// only after a successful logout, and the log entry records the applet moniker and
        /// instance.
        /// </summary>
        public Result InactivityLogout(string smonk, string sapid)
        {
            Result res = Result.Success;
            res = CurrentUser.Logout(Identity.CurrentUser, Session.SessionID, true);

            Session.Clear();
            if (res.IsSuccess)
            {
                string loginMessage = string.Format("Return to Login - Inactivities log out.  AppletMoniker {0}, Instance {1}", smonk, sapid);
                ServerApplication.LogEntry("CBlock", ResultSeverity.CallTrace, 782, loginMessage);
                res += VisualApplet.CallEventProc(
                            null,
                            "Welririx.Login.LoginApplet",
                            "InitView",
                            null,
                            null,
                            this,
                            null,
                            true);
            }

            return res;
        }

        /// <summary>
        /// Parses the request as XML with XmlResolver unset and removes the first ITEM named
        /// PasswordField. Text that is not well-formed XML is replaced by a fixed message rather
        /// than logged.
        /// </summary>
        private string RemovePasswordClientData(string clientData)
        {
            //If the password field is part of the data, it must be removed before logging
            string logData = clientData;
            try
            {
                XmlDocument temp = new XmlDocument();
                temp.XmlResolver = null;
                temp.InnerXml = clientData;
                XmlNode passwordNode = temp.SelectSingleNode("//ITEM[@name='PasswordField']");
                if (passwordNode != null)
                {
                    passwordNode.ParentNode.RemoveChild(passwordNode);
                    logData = temp.InnerXml;
                }
            }
            catch (XmlException)
            {
                logData = "Request data could not be parsed for logging";
            }

            return logData;
        }

        public Result RegisterComponentMoniker(string name, string moniker)
        {
            return Welririx.UI.Web.Controls.Page.RegisterComponentMoniker(Form, name, moniker);
        }

        /// <summary>
        /// Marks every command OnPostBack and gives page-dependent commands this page. A
        /// close-window command flags the page as closing. Tree commands other than
        /// CmdAddModuleSettingsCommands are gathered into the single m_TreeCommands group, which is
        /// added to m_Commands directly. Error messages use the Add overload with false, the same
        /// call AddInitCommand makes.
        /// </summary>
        public Result AddCommand(Command cmd)
        {
            Result res = Result.Success;

            cmd.OnPostBack = true;
            IPageDependantCommand dependantCommand = cmd as IPageDependantCommand;
            if (dependantCommand != null)
            {
                dependantCommand.DependentPage = this;
            }

            if (cmd is ICloseWindowCommand)
            {
                m_IsClosing = true;
            }

            if (cmd is CmdTreeCommand)
            {
                if (cmd is CmdAddModuleSettingsCommands)
                    res = Commands.Add(cmd);
                else
                {
                    if (m_TreeCommands == null)
                        m_Commands.Add(m_TreeCommands = new CmdMultipleTreeCommands());
                    m_TreeCommands.Add(cmd as CmdTreeCommand);
                }
            }
            else if (cmd is CmdShowErrorMessage)
			{
				//create a delayed command fro the error box to allow the System Popup Closed to happen
				res = Commands.Add(cmd, false);
			}
			else
			{
				res = Commands.Add(cmd);
			}

            return res;
        }

		/// <summary>
		/// Works like AddCommand, except that every non-tree command, and the tree group when first
		/// created, goes through Add(cmd, false). It neither sets the closing flag nor treats
		/// CmdAddModuleSettingsCommands apart. Tree commands join whichever group either method
		/// created first.
		/// </summary>
		public Result AddInitCommand(Command cmd)
		{
			Result res = Result.Success;

            cmd.OnPostBack = true;
            IPageDependantCommand dependantCommand = cmd as IPageDependantCommand;
            if (dependantCommand != null)
            {
                dependantCommand.DependentPage = this;
            }

			if (cmd is CmdTreeCommand)
			{
				if (m_TreeCommands == null)
					m_Commands.Add(m_TreeCommands = new CmdMultipleTreeCommands(), false);
				m_TreeCommands.Add(cmd as CmdTreeCommand);
			}
			else
				res = m_Commands.Add(cmd, false);

			return res;
		}

		/// <summary>
		/// AddInitCommand sets OnPostBack as well, so this call behaves the same as AddInitCommand.
		/// </summary>
		public Result AddSetupCommand(Command cmd)
		{
			cmd.OnPostBack = true;
			return AddInitCommand(cmd);
		}

		/// <summary>
		/// Drops both references, but the old container stays among the form's controls. The next
		/// read of Commands creates a new container and adds it as well.
		/// </summary>
		public void ClearAllCommands()
		{
			m_Commands = null;
			m_TreeCommands = null;
		}


		/// <summary>
		/// Auditing runs only when a current user is available.
		/// </summary>
		private void AuditUser()
		{
			if (Welririx.Core.Security.UserSecurityService.IsCurrentUserAvailable)
				Welririx.Core.UserAuditing.Update(Welririx.Core.License.Audit.AuditType.UpdateOnUserActivity);
		}

		/// <summary>
		/// Walks the request XML node by node and stops after the first failed result. Each handler
		/// must move the reader past its own element, and non-element nodes are skipped with Read.
		/// </summary>
		private Result ProcessRequest(string req)
		{
			Result res = Result.Success;
			XmlTextReader xreq = XmlUtils.ReadXml(req);
			xreq.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;

			while (!xreq.EOF && res.IsSuccess)
			{
				if (xreq.IsStartElement())
				{

					//Update the Client Last Request information
					if (xreq.Name.ToUpper() != "PING")
					{
						// Non-ping elements count as user activity. The first one in a session
						// seeds the last request window with the login applet id, and any element
						// with an applet attribute becomes the new last window and time.
						string moniker = xreq.GetAttribute("applet");
						if (this.Page.Session[SessionConstants.LastRequestDateTime] == null)
						{
							this.Page.Session[SessionConstants.LastRequestDateTime] = DateTime.Now;
							this.Page.Session[SessionConstants.LastRequestWindowID] = "Welririx.Login.LoginApplet:0";
						}

						if (moniker != null && moniker.Length > 0)
						{
							this.Page.Session[SessionConstants.LastRequestWindowID] = moniker;
							this.Page.Session[SessionConstants.LastRequestDateTime] = DateTime.Now;
						}

						AuditUser();
                        
					}
					else
					{
						// Pings from an active window refresh the last request window and time.
						// Other pings record only the last ping window, which PingTracker later
						// compares with its apid.
						string apid = xreq.GetAttribute("apid");
						string currentActivity = xreq.GetAttribute("active");
						if (currentActivity != null && currentActivity.ToUpper() == Boolean.TrueString.ToUpper())
						{
							this.Page.Session[SessionConstants.LastRequestWindowID] = apid;
							this.Page.Session[SessionConstants.LastRequestDateTime] = DateTime.Now;
						}
						else
							this.Page.Session[SessionConstants.LastPingWindowID] = apid;
					}


					//Process the Message
					switch (xreq.Name.ToUpper())
					{
						case "GPAGE":
							res = UpdateGridPage(xreq);
							break;
						case "GFILTER":
							res = FilterGrid(xreq);
							break;
						case "GSORT":
							res = SortGrid(xreq);
							break;
						case "GTOTALREC":
							res = GridSetTotalRecords(xreq);
							break;
						case "GSELRECORDS":
							res = GridSelectRecords(xreq);
							break;
						case "GCLEARSELECTION":
							res = GridClearSelection(xreq);
							break;
						case "ERRMSG":
							res = OpenErrorMessage(xreq);
							break;
						case "LEE":
							res = SaveErrorMessage(xreq);
							break;
						// The report file goes through MapReportPath, which throws for a path
						// outside App_Data/Reports. After a successful send, the default message
						// and title are replaced by localized strings when found and shown in a
						// 400 by 150 info box.
						case "SEM":
							{
								string msgto = xreq.GetAttribute("to");
								string title = xreq.GetAttribute("title");
								string detail = xreq.GetAttribute("detail");
								string file = MapReportPath(xreq.GetAttribute("file"));
								string comments = xreq.GetAttribute("comments");
								res = VisualApplet.SendErrorMessage(msgto, title, detail, file, comments);
								if (res.IsSuccess)
								{
									string msg = "Message successfully sent to {0}";
									string msgt = "Message Sent";

									res = Core.ServerApplication.Strings.LoadLocalString(ref msg, null, "ErrMsgSent");
									if (res.IsSuccess)
									{
										msg = string.Format(msg, msgto);
										res = Core.ServerApplication.Strings.LoadLocalString(ref msgt, null, "ErrMsgSentTitle");
									}
									if (res.IsSuccess)
										AddCommand(
											new CmdShowMessageBox(
												CmdShowMessageBox.MessageBoxType.Info,
												msgt,
												msg,
												null,
												400,
												150,
												false,
												null));
								}
								xreq.Read();
								break;
							}
						case "KAI":
							res = KillAppletInstance(xreq);
							break;
						case "GRIDEXPORT":
							res = ExportGrid(xreq);
							break;
						// These wrapper elements carry nothing themselves; Read steps into their
						// children.
						case "EVENTS":
						case "REQUEST":
							xreq.Read();
							break;
						// ReadOuterXml returns the element and moves past it, so no extra Read is
						// needed.
						case "DATA":
							m_Data = xreq.ReadOuterXml();
							break;
						case "BASES":
							m_Bases = xreq.ReadOuterXml();
							break;
						case "PREFS":
							res = ProcessPreferenceChanges(xreq);
							break;
						// Reads the attributes, steps past the EVENT start tag, then collects
						// arguments: inline ones from the function text first, then one per PARAM
						// element. For "Save(1, abc)" the greedy pattern captures "1, abc", args
						// become "1" and "abc", and the function becomes "Save".
						// Converter.ParamTagToObject must advance the reader past each PARAM, or
						// the loop never ends.
						case "EVENT":
							{
								string applet = xreq.GetAttribute("applet");
								string monk = xreq.GetAttribute("moniker");
								string function = xreq.GetAttribute("fn");
								string src = xreq.GetAttribute("src");
								string vid = xreq.GetAttribute("vid");
								m_ViewPage = xreq.GetAttribute("page");
								ArrayList args = null;
								xreq.Read();

								//Arguments may also be given inline with the function name
								int argStart = function.IndexOf('(');
								if (argStart != -1)
								{
									Match inlineArgs = Regex.Match(function, @"\((?<arg>.+)\)");
									if (args == null)
										args = new ArrayList();
									foreach (string arg in inlineArgs.Groups["arg"].Value.Split(','))
										args.Add(arg.Trim());
									function = function.Substring(0, argStart).Trim();
								}

								while (xreq.Name.ToUpper() == "PARAM")
								{
									if (args == null)
										args = new ArrayList();
									args.Add(Converter.ParamTagToObject(xreq, CurrentUser));
								}

                                // Without collected arguments, the params array that ProcessEvent
                                // receives is empty rather than null.
                                if (args == null)
                                    res = ProcessEvent(applet, m_Data, m_Bases, monk, function, src, vid);
                                else
                                    res = ProcessEvent(applet, m_Data, m_Bases, monk, function, src, vid, args.ToArray());
								break;
							}
						case "PING":
							res = ProcessPing(xreq);
							break;
						// An unknown element fails the result, which ends the loop after this
						// element.
						default:
							res = new Result(ApplicationError.CLIENT_UNKNOWN_REQ_NODE,
								ResultSeverity.Error, "Unknown request item " + xreq.Name + " at line " + xreq.LineNumber);
							xreq.Read();
							break;
					}
				}
				else
					xreq.Read();


			} //while events to process and message is good
			return res;
		}

		/// <summary>
		/// Process Client Side Events
		/// </summary>
		private Result ProcessEvent(string aid, string dataset, string bases, string moniker, string fn, string src, string vid, params object[] args)
		{
		    Result res;
			// SystemPopupClosed is handled without an applet. Any other function first queues,
			// through AddInitCommand, a script that copies cview helpers into local variables. It
			// then runs through CallEventProc with m_RuleContext set, so this page's view and
			// moniker properties reflect the event. FinishProcessingEvent runs only if the call
			// succeeded and returned an applet, and the context is cleared afterwards.
			if (fn == "SystemPopupClosed")
			{
				res = SystemPopupClosed(src, args);
			}
			else
			{
				StringBuilder s = new StringBuilder();
				s.AppendLine("if (cview) {");
				s.Append("var addExpressionWidthControl=cview.addExpressionWidthControl;");
				s.Append("var addExpressionHeightControl=cview.addExpressionHeightControl;");
				s.Append("var format=cview.format;");
				s.AppendLine("}");

                Storage.LocalStorage.Storage.ViewId = vid;
                m_RuleContext = new VisualContext(src, this, null, aid, moniker, dataset, bases, vid);
			    AddInitCommand(new CmdRenderScript(s.ToString()));

                VisualApplet applet = null;

                res = VisualApplet.CallEventProc(m_RuleContext, fn, null, out applet, args);

                if (res.IsSuccess && applet != null)
                {
                    res += applet.FinishProcessingEvent();
                }

				m_RuleContext = null;
			}

            return res;
		}

		/// <summary>
		/// Reads consecutive PREF elements. The page attribute is cut to its last path segment, so
		/// "views/admin/Page.aspx" becomes "Page.aspx". Each apid gets one applet, created on first
		/// use and reused for later prefs. A pref is saved only when it has both apid and monk and
		/// CreatePreferenceSet returns data, and the loop stops at the first failure.
		/// </summary>
		private Result ProcessPreferenceChanges(XmlTextReader req)
		{
			Result res = Result.Success;

			Hashtable appletsChanged = new Hashtable();
			req.Read();
			while (req.Name.ToUpper() == "PREF" && res.IsSuccess)
			{
				string page = req.GetAttribute("page");
				if (page.IndexOf('/') > -1)
					page = page.Substring(page.LastIndexOf('/') + 1);

				string id = req.GetAttribute("id");
				string type = req.GetAttribute("type");
				string apid = req.GetAttribute("apid");
				string monk = req.GetAttribute("monk");
				if (apid != null && apid.Length > 0 && monk != null && monk.Length > 0)
				{
					VisualApplet applet = null;
					if (appletsChanged.Contains(apid))
						applet = (VisualApplet)appletsChanged[apid];
					else
					{
                        Applet a = null;
                        VisualContext ctx = new VisualContext(id, this, null, apid, monk);
						res = Applet.CreateApplet(out a, CurrentUser, ctx);
						if (res.IsSuccess && a is VisualApplet)
						{
							applet = (VisualApplet)a;
							appletsChanged.Add(apid, applet);
						}
					}
					if (applet != null)
					{
						Welririx.Core.Prefs.PreferenceSet p = null;
						res = applet.CreatePreferenceSet(req, ref p);
						if (res.IsSuccess && !res.IsNoDataFound)
							applet.SavePreference(page, p);
					}
				}
				req.Read();
			}

			//Last chance to save if the applet didn't get closed
			if (ServerApplication.SysConfig.KeepPreferences)
			{
				foreach (DictionaryEntry appChange in appletsChanged)
				{
					res = ((VisualApplet)appChange.Value).SavePreferences();
					if (res.HasFailed)
						break;
				}
			}

			// Consumes the PREFS end tag when the loop stopped on it, leaving the reader on the
			// next element.
			if (req.Name.ToUpper() == "PREFS")
				req.Read();
			return res;
		}

		/// <summary>
		/// Creates the container at most once, marks it for postback and adds it to the form found
		/// by Form. A top-level HtmlForm is required.
		/// </summary>
		private void SetUpCommands()
		{
			if (m_Commands == null)
			{
				m_Commands = new CommandContainer();
				m_Commands.OnPostback = true;
				Form.Controls.Add(m_Commands);
			}
		}

		/// <summary>
		/// Reports an error left in Application state once: it is shown in an error box and then
		/// removed, so only the first request to arrive sees it. A stored value of any other type
		/// is removed without being shown.
		/// </summary>
		private bool CheckForApplicationErrors()
		{
			object appError = Application[Global.ApplicationErrorSpace];
			if (appError != null)
			{
				if (appError is Result)
					VisualApplet.OpenErrorBox((Result)appError, this);
				else if (appError is Exception)
					VisualApplet.OpenErrorBox((Exception)appError, this);

				Application.Remove(Global.ApplicationErrorSpace);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A stored session init result is removed after the first request that sees it, and only a
		/// failed one is shown.
		/// </summary>
		private void CheckForSessionInitErrors()
		{
			Result res = Session[SessionConstants.SessionInitResult] as Result;
			if (res != null)
			{
				if (res.HasFailed)
					VisualApplet.OpenErrorBox(res, this);
				Session.Remove(SessionConstants.SessionInitResult);
			}
		}
		
		/// <summary>
		/// Lets the request through in four cases: the view is an Error.aspx or Message.aspx page,
		/// the posted XML is a login attempt to the login applet, forceLogin is present with no
		/// posted XML, or a user is in session. Otherwise it tries auto login and proceeds only if
		/// the out value reports success. The returned result carries only the auto login outcome.
		/// </summary>
		private Result CheckForLogin(out bool continueRequest)
		{
			bool valid = false;
			Result res = Result.Success;

			if (!valid && Request.QueryString["view"] != null)
			{
				if (Request.QueryString["view"].EndsWith("Error.aspx"))
					valid = true;
				else if (Request.QueryString["view"].EndsWith("Message.aspx"))
					valid = true;
			}
			
			// If we are doing a login, don't need to attempt to sign in.
			if (!valid && ClientData.IndexOf("moniker='Welririx.Login.LoginApplet'") > 0)
			{
				if ((ClientData.IndexOf("fn='AttemptLogin'") > 0) || (ClientData.IndexOf("fn='OnAttemptLoginClosed'") > 0))
					valid = true;
			}

			if (Request.QueryString["forceLogin"] != null && ClientData.Length == 0)
				valid = true;
            
            if (!valid && this.Page.Session[SessionConstants.CurrentUser] != null)
				valid = true;

			if(!valid)
			{
				bool allowAutoLogin = Welririx.Core.ServerApplication.SysConfig.AllowAutoLogin;
				res = PageUtils.AttemptAutoLogin(Session, out allowAutoLogin);
				if(res.IsSuccess)
				{
					if(allowAutoLogin)
						valid = true;
				}
			}
			continueRequest = valid;
			return res;
		}

		/// <summary>
		/// Handles deep links that name an applet in the monk query key, but only when there is no
		/// posted XML or no user in session. It returns false only for such a link without posted
		/// XML; with posted XML it returns true and processing continues. Any error comes back
		/// through res.
		/// </summary>
		private bool CheckForAutoForward(ref Result res)
		{
			bool forwarded = true;

			if (ClientData.Length == 0 || Session[SessionConstants.CurrentUser] == null)
			{
				if (Request.QueryString["monk"] != null && Request.QueryString["monk"].Length > 0)
				{

					forwarded = ClientData.Length > 0;

					bool autoLogin = Session[SessionConstants.CurrentUser] == null;
					// A ticket query value is decrypted and its user loaded, the password compared
					// and the user logged in. On success the user goes into session with
					// OpenNewWindows on, and auto login is no longer attempted.
					if (autoLogin)
					{
						if (Request.QueryString["ticket"] != null && Request.QueryString["ticket"].Length > 0)
						{
							Ticket ticket = new Ticket();
							res = ticket.FromEncryptedString(Request.QueryString["ticket"]);
							if (res.IsSuccess)
							{
								IAccessUser u = null;
								Welririx.Core.Data.CDBProvider prov = null;
								res = ServerApplication.GetProvider(ticket.ProviderName, ref prov);
								if (res.IsSuccess)
									res = ServerApplication.NewUserComponent(prov, ref u);
								if (res.IsSuccess && u != null)
								{
									u.UserName = ticket.User;
									res = u.Load();
								}
								if (res.IsSuccess && !res.IsNoDataFound)
								{
									bool success = false;
									res = u.ComparePassword(ticket.Password, ref success);

									if (res.IsSuccess && success != false)
									{
										res = u.Login(null);
										if (res.IsSuccess)
										{
											Session[SessionConstants.CurrentUser] = u;
											//by default, set open new windows to true
											CurrentUser.Preferences.OpenNewWindows = true;
											autoLogin = false;
										}
									}
									else if (res.IsSuccess && !success)
										res = new Result(0, ResultSeverity.Error, string.Format("Invalid password for user '{0}' was found in encrypted ticket", ticket.User));
								}
								else if (res.IsNoDataFound)
									res = new Result(0, ResultSeverity.Error, string.Format("User name '{0}' in encrypted ticket could not be found", ticket.User));
							}
						}
					}
					if (res.IsSuccess)
					{
						// Without a ticket login, auto login is tried when configured. Under
						// claims authentication, a failed or disallowed auto login is not reported
						// as an error.
						if (autoLogin)
						{
							// We only want to log in if we can log in..otherwise throw an error.
							if (ServerApplication.SysConfig.AllowAutoLogin)
							{
								bool autoLoginSuccess;
								res = PageUtils.AttemptAutoLogin(Session, out autoLoginSuccess);
								if (res.IsSuccess)
								{
									if (!autoLoginSuccess)
									{
										if (!ServerApplication.SysConfig.ClaimsAuthentication)
										{
											res = Identity.IsAnonymous
												? new Result(0,
															 ResultSeverity.Error,
															 "Unable to sign in for viewer request.  System is currently running with anonymous access enabled")
												: new Result(
													  0,
													  ResultSeverity.Error,
													  string.Format("Unable to log in user for request string.  Single Sign On is not enabled for windows principle account {0}.  Or single sign on is not enabled in Welririx8.config", Identity.CurrentUser));
										}
									}
								}
							}
							else if (!ServerApplication.SysConfig.ClaimsAuthentication)
								res = new Result(0,
												 ResultSeverity.Error,
												 "Unable to sign in for the viewer request.  The system is not configured to allow auto login,");
						}
						if (res.IsSuccess)
						{
							string monk = Request.QueryString["monk"];
							string queryDisplayFlag = Request.QueryString["isQuery"];
							// isQuery "true" opens the applet with no key. "false", or no isQuery
							// value, opens it with a key from the query string. Any other
							// non-empty value opens nothing.
							if (queryDisplayFlag != null && queryDisplayFlag.Length > 0)
							{
								if (queryDisplayFlag.Equals("true"))
								{
									res = VisualApplet.CallEventProc(null, monk, "InitView", null, null, this, null, null);
								}
								else if (queryDisplayFlag.Equals("false"))
								{
									object key = GetKeyFromQueryString(monk);
									res = VisualApplet.CallEventProc(null, monk, "InitView", null, null, this, null, key);
								}
							}
							else
							{
								object key = GetKeyFromQueryString(monk);
								res = VisualApplet.CallEventProc(null, monk, "InitView", null, null, this, null, key);
							}

							// The loop breaks right after replacing an item, because List's
							// indexer setter would make the running enumerator throw on its next
							// step. Any CmdNavigateView met earlier with IsOpenWindowOverride has
							// its overrides cleared.
							foreach (var cmd in m_Commands.Items)
							{
								if (cmd is CmdOpenWindow)
								{
									// Overwrite the first CmdOpenWindow with a CmdNavigateView. 
									// CmdNavigateView has member IsOpenWindowOverride, which informs the client to 
									// not open a new window. This is still using frames and will have some undesired effects.
									// It is very unlikely that the client application will produce more than one CmdOpenWindow, 
									// so it is okay to just use the first and ignore any others that were also produced.
									CmdOpenWindow openWindow = cmd as CmdOpenWindow;
									var navigationView = new CmdNavigateView(openWindow.URL, openWindow.Moniker, openWindow.AppletID, ViewId);
									m_Commands.Items[m_Commands.Items.IndexOf(openWindow)] = navigationView;
									break;
								}
								else if (cmd is CmdNavigateView)
								{
									if (((CmdNavigateView)cmd).IsOpenWindowOverride)
										((CmdNavigateView)cmd).ClearViewAndOverrides();
								}
							}
						}
					}
				}
			}
			return forwarded;
		}

		/// <summary>
		/// Uses the first present query key among ki, ks and id. ki is parsed with Int32.Parse,
		/// which throws on non-numeric text, and ks is used as a string. An id loads the associated
		/// component by partial identifier and returns its PrimaryKey. Returns null when none of
		/// the three is present.
		/// </summary>
		private object GetKeyFromQueryString(string moniker)
		{
			object key = null;

			if (Request.QueryString["ki"] != null && Request.QueryString["ki"].Length > 0)
			{
				key = Int32.Parse(Request.QueryString["ki"]);
			}
			else if (Request.QueryString["ks"] != null && Request.QueryString["ks"].Length > 0)
			{
				key = Request.QueryString["ks"];
			}
			else if (Request.QueryString["id"] != null && Request.QueryString["id"].Length > 0)
			{
				var s = Request.QueryString["id"];
				var monk = ServerApplication.MonkConfig.GetComponentForAssociation(moniker);
				if (monk == null)
				{
					throw new ArgumentException("Association could not be found for the supplied moniker");
				}
				var user = Session[SessionConstants.CurrentUser];
				// The component moniker is built as "Welririx." plus the family name, a dot and
				// the simple moniker.
				var component = ServerApplication.NewComponent("Welririx." + monk.Family.FamilyName + "." + monk.SimpleMoniker, (IAccessUser) user);
				component.LoadWithPartialID(s).Assert("Unable to load the component by identifier");
				key = component.PrimaryKey;
			}

			return key;
		}

		/// <summary>
		/// Reads the grid state inside RunWithinView for the vid view. A state with a Bind value is
		/// refreshed; without one, its grid command is marked ClearFirst.
		/// </summary>
		private Result UpdateGridPage(XmlTextReader xreq)
		{
			string xvid = xreq.GetAttribute("vid");
			return Commands.RunWithinView<Result>(xvid, () =>
			{
				Result res = Result.Success;

				string state = xreq.ReadInnerXml();
				var gs = new GridState(state, this, true);
				if (gs != null)
				{
					if (gs.Bind != null && gs.Bind.Length > 0)
					{
						if (res.IsSuccess)
							gs.Refresh(true);
					}
					else
						gs.GridCommand.ClearFirst = true;
				}
				else
				{
					res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "Could not retrieve grid state from " + state);
				}
				return res;
			});
		}

		/// <summary>
		/// Reads the state before entering the view scope, attaches this page to it and adds the
		/// refresh result.
		/// </summary>
		private Result FilterGrid(XmlTextReader xreq)
		{
			string xvid = xreq.GetAttribute("vid");
			string xapid = xreq.GetAttribute("apid");
			string xmonk = xreq.GetAttribute("monk");
			string state = xreq.ReadInnerXml();
			return Commands.RunWithinView<Result>(xvid, () =>
			{
				var gs = new GridState(state, this);
				Result res = Result.Success;
				if (gs != null)
				{
					gs.Page = this;
					res += gs.Refresh(true);
				}
				else
				{
					res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error,
									 "Could not retrieve grid state from client " + state);
				}
				return res;
			});
		}

		/// <summary>
		/// A bound grid that does not use non-bound sort sets its sort columns only when level is
		/// 2, calling SetSortColumns with null. Any other grid gets PerformSort on its command.
		/// Both then refresh, and the refresh result is added to any sort-column result.
		/// </summary>
		private Result SortGrid(XmlTextReader xreq)
		{
			Result res = Result.Success;
			string xvid = xreq.GetAttribute("vid");
			string xapid = xreq.GetAttribute("apid");
			string xmonk = xreq.GetAttribute("monk");
			string level = xreq.GetAttribute("level");

			string state = xreq.ReadInnerXml();

			return Commands.RunWithinView<Result>(xvid, () =>
			{
				var gs = new GridState(state, this);
				if (gs != null)
				{
					gs.Page = this;
					if (gs.Bind != null && gs.Bind.Length > 0 && !gs.UseNonBoundSort)
					{
						int iLevel = 0;
						if (level != null && level.Length > 0)
						{
							iLevel = Int32.Parse(level);
						}

						if (iLevel == 2)
							res = gs.SetSortColumns(null, iLevel);
					}
					else
						gs.GridCommand.PerformSort = true;
					res += gs.Refresh(true);
				}
				else
					res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "Could not retrieve grid state from client " + state);
				return res;
			});
		}

		/// <summary>
		/// Clears the selection of the grid described by the posted state, within the vid view.
		/// </summary>
		private Result GridClearSelection(XmlTextReader xreq)
		{
			Result res;
			string xvid = xreq.GetAttribute("vid");
			return Commands.RunWithinView<Result>(xvid, () =>
			{
				string state = xreq.ReadInnerXml();
				var gs = new GridState(state, this);
				if (gs != null)
					res = gs.ClearSelections();
				else
					res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "GridClearSelection: Could not retrieve grid state from client " + state);
				return res;
			});
		}

		/// <summary>
		/// Queues a setTotal script for the grid's client control when a display count is
		/// available. For ID "g1" and 250 rows the script is cview.getControl('g1',
		/// 'ipsDataGrid').setTotal(250);.
		/// </summary>
		private Result GridSetTotalRecords(XmlTextReader xreq)
		{
			Result res = Result.Success;
			string xvid = xreq.GetAttribute("vid");
			return Commands.RunWithinView<Result>(xvid, () =>
			{
				string state = xreq.ReadInnerXml();
				var gs = new GridState(state, this);
				if (gs != null)
				{
					int? rowCount = gs.GetTotalRecordCountDisplay();
					if (rowCount.HasValue)
					{
						this.AddCommand(
							new CmdRenderScript(
								string.Format("cview.getControl('{0}', 'ipsDataGrid').setTotal({1});", gs.ID, rowCount)));
					}
				}
				else
					res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "GridGetTotalRecords: Could not retrieve grid state from client " + state);
				return res;
			});
		}
        
        /// <summary>
        /// The range follows the grid XML in the posted state. For
        /// "&lt;/grid&gt;&lt;from&gt;&lt;page&gt;2&lt;/page&gt;&lt;recno&gt;5&lt;/recno&gt;&lt;/from&gt;&lt;to&gt;&lt;page&gt;3&lt;/page&gt;&lt;recno&gt;1&lt;/recno&gt;&lt;/to&gt;",
        /// SelectRows receives "2", "5", "3" and "1". If the pattern does not match, all four are
        /// empty strings.
        /// </summary>
        private Result GridSelectRecords(XmlTextReader xreq)
        {
            Result res;
            string xvid = xreq.GetAttribute("vid");
            return Commands.RunWithinView<Result>(xvid, () =>
            {
                string state = xreq.ReadInnerXml();
                var gs = new GridState(state, this);
                if (gs != null)
                {
                    string pattern = @"\</grid\>\<from\>\<page\>(?<fromPage>\d+)\</page\>\<recno\>(?<fromRec>\d+)\</recno\>\</from\>\<to\>\<page\>(?<toPage>\d+)\</page\>\<recno\>(?<toRec>\d+)\</recno\>\</to\>";
                    var splits = Regex.Match(state, pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    var fromPage = splits.Groups["fromPage"].Value;
                    var fromRec = splits.Groups["fromRec"].Value;
                    var toPage = splits.Groups["toPage"].Value;
                    var toRec = splits.Groups["toRec"].Value;

                    res = gs.SelectRows(fromPage, fromRec, toPage, toRec);
                }
                else
                    res = new Result(ApplicationError.CLIENT_MISSING_ARG, ResultSeverity.Error, "GridClearMark: Could not retrieve grid state from client " + state);
                return res;
            });
        }
        
        /// <summary>
        /// The client's title and message become an error box, and ReadOuterXml moves the reader
        /// past the element.
        /// </summary>
        private Result OpenErrorMessage(XmlTextReader xreq)
		{
			string title = xreq.GetAttribute("title");
			string msg = xreq.GetAttribute("msg");
			string detail = xreq.ReadOuterXml();
			VisualApplet.OpenErrorBox(new Result(ApplicationError.CLIENT_REQ_FROM_CLIENT,
				ResultSeverity.Error, string.Format("Client Error ({0}): {1}", title, msg)), this);
			return Result.Success;
		}

		/// <summary>
		/// Maps the virtual path of an error report that the client names; a report lies in App_Data/Reports.
		/// </summary>
		private string MapReportPath(string virtualPath)
		{
			// The folder ends with a directory separator, so a sibling such as App_Data/Reports2
			// does not match the prefix. GetFullPath resolves ".." segments before the
			// case-insensitive comparison, and a file anywhere else raises an exception instead of
			// a return value.
			string folder = Path.Combine(ServerApplication.Path, "App_Data", "Reports") + Path.DirectorySeparatorChar;
			string file = Path.GetFullPath(Server.MapPath(virtualPath));
			if (!file.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
				throw new ApplicationException(string.Format("Error report {0} is not in App_Data/Reports", virtualPath));
			return file;
		}

		/// <summary>
		/// Appends an HTML report, in Unicode, to the file built from path (first character
		/// dropped) plus fnam, which MapReportPath confines to App_Data/Reports. The report lists
		/// time, user, provider, the unescaped description, the view and CBlock sources, and every
		/// session key with its value. The finally block closes the file and moves the reader on
		/// whether or not writing failed.
		/// </summary>
		private Result SaveErrorMessage(XmlTextReader xreq)
		{
			var res = Result.Success;
			StreamWriter sw = null;
			try
			{
				string cblock = xreq.GetAttribute("cblk");
				string view = xreq.GetAttribute("view");
				string desc = xreq.GetAttribute("desc");
				string fnam = xreq.GetAttribute("fnam");
				string path = xreq.GetAttribute("path");

				string fname = MapReportPath(path.Substring(1) + fnam);
				sw = new StreamWriter(fname, true, Encoding.Unicode);
				var tw = new HtmlTextWriter(sw, " ");
				tw.WriteFullBeginTag("HTML");
				tw.WriteFullBeginTag("BODY");
				tw.WriteBeginTag("TABLE");
				tw.WriteAttribute("border", "1");
				tw.WriteAttribute("width", "100%");
				tw.Write(" style");
				tw.Write("=\"");
				tw.WriteStyleAttribute("font-size", "smaller");
				tw.Write('"');
				tw.Write('>');

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("<CENTER>Problem recorded: " + DateTime.Now.ToString() + " User: " + CurrentUser.UserName + "  Provider: " + CurrentUser.UsersDefaultProvider.Name + "</CENTER>");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("&nbsp;");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("Problem Description");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");
				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write(unEscape(desc));
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("&nbsp;");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("View Source");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");
				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write(unEscape(view));
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("&nbsp;");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("CBlock Source");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");
				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write(unEscape(cblock));
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");
				tw.Write("&nbsp;");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");

				tw.WriteFullBeginTag("TR");
				tw.WriteFullBeginTag("TD");

				tw.WriteBeginTag("TABLE");
				tw.WriteAttribute("border", "1");
				tw.WriteAttribute("width", "100%");
				tw.Write(" style");
				tw.Write("=\"");
				tw.WriteStyleAttribute("font-size", "smaller");
				tw.Write('"');
				tw.Write('>');
				tw.WriteFullBeginTag("CAPTION");
				tw.Write("Session State");
				tw.WriteEndTag("CAPTION");
				foreach (string skey in this.Context.Session.Keys)
				{
					tw.WriteFullBeginTag("TR");
					tw.WriteFullBeginTag("TD");
					tw.Write(skey);
					tw.WriteEndTag("TD");
					tw.WriteFullBeginTag("TD");
					tw.Write(this.Context.Session[skey].ToString());
					tw.WriteEndTag("TD");
					tw.WriteEndTag("TR");
				}
				tw.WriteEndTag("TABLE");
				tw.WriteEndTag("TD");
				tw.WriteEndTag("TR");
				tw.WriteEndTag("TABLE");
				tw.WriteEndTag("BODY");
				tw.WriteEndTag("HTML");
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}

				xreq.Read();
			}
			return res;
		}


		/// <summary>
		/// Char.TryParse accepts exactly one character, so "," parses while ",," or an empty value
		/// does not. The grid state is read from the element's inner XML, exported through a
		/// download command, then refreshed.
		/// </summary>
		private Result ExportGrid(XmlTextReader xreq)
        {
            Result res = Result.Success;
            string filename = xreq.GetAttribute("exportfilename");
            string sDelimiter = xreq.GetAttribute("exportdelimiter");

            char delimiter;
            if (!Char.TryParse(sDelimiter, out delimiter))
            {
                res = new Result(0, ResultSeverity.Error
                    , string.Format("Invalid delimiter character {0}", sDelimiter));
            }
            
            string state = xreq.ReadInnerXml();
            GridState gs = new GridState(state, this);

            res += ExportGridData(gs, filename, delimiter);

            // This is just to poke it to reset.  This means if you mess it up, you can't export it again...unless you refresh this.
            res += gs.Refresh(true);
            xreq.Read();
            return res;
        }

        /// <summary>
        /// Wraps the name in double quotes where they are missing, so report.csv becomes
        /// "report.csv". It then queues a CSV download that shows an open/save dialog.
        /// </summary>
        private Result ExportGridData(GridState state, string exportFileName, char exportDelimiter)
        {
            CmdDownloadAttachment cmd = new CmdDownloadAttachment();

            // The String.Replace call was put in because the code was calling Download, 
            // but the older method expected the exportName to be wrapped in quotes.
            string temp = exportFileName.StartsWith("\"") ? exportFileName : "\"" + exportFileName;
            temp = temp.EndsWith("\"") ? temp : temp + "\"";
            cmd.FileName = temp;
            cmd.ShowOpenSaveDialog = true;
            cmd.Data = state.Export(exportDelimiter);
            cmd.ContentType = EMail.GetMimeType(EMail.MimeTypes.csv.ToString());
            return AddCommand(cmd);
        }

		/// <summary>
		/// Runs CleanUp on the named applet. If that succeeded and a parent id was given, it then
		/// runs the method named by pmtd on the parent applet pmon. Without apid the result fails,
		/// and the element's XML is read into the message.
		/// </summary>
		private Result KillAppletInstance(XmlTextReader xreq)
		{
			Result res;
			string apid = xreq.GetAttribute("apid");
			string monk = xreq.GetAttribute("monk");
			string pmon = xreq.GetAttribute("pmon");
			string paid = xreq.GetAttribute("paid");
			string pmtd = xreq.GetAttribute("pmtd");
			if (apid != null && apid.Length > 0)
			{
				res = ProcessEvent(apid, null, null, monk, "CleanUp", null, null);
			}
			else
			{
				res = new Result(ApplicationError.CLIENT_KAI_ERROR, ResultSeverity.Error,
					"Could not kill applet requested in " + xreq.ReadOuterXml());
			}

			if (res.IsSuccess && paid != null && paid.Length > 0)
			{
				res = ProcessEvent(paid, null, null, pmon, pmtd, null, null);
			}
			xreq.Read();
			return res;
		}

		/// <summary>
		/// Response to a popup window closed
		/// </summary>
		/// <param name="id">The Id of the Control that opened the window</param>
		/// <param name="info">The return info from the window</param>
		private Result SystemPopupClosed(string id, params object[] info)
		{
			// info[0] holds the popup's return value. A GridState writes into control id either
			// the named column of its first selected row or its selected key. A component writes
			// its PrimaryKey. An integer string is written only when positive, so "0" and "-1" are
			// dropped, and any other text is written as is. Focus moves to the control after a
			// successful set.
			Result res = Result.Success;

			if (info != null && info.Length > 0)
			{
				if (info[0] is GridState)
				{
					var gs = info[0] as GridState;
					string columnName = null;

					if (info.Length > 1)
						columnName = info[1] as String;

					if (gs.SelectedKey != null)
					{
						if (columnName != null && gs.SelectedRows.Count > 0 && gs.Columns[columnName] != null)
						{
							// The column index is found by comparing the column object for
							// columnName with the column at each position.
							int iCol = 0;
							for (; iCol < gs.Columns.Count; iCol++)
							{
								if (gs.Columns[iCol] == gs.Columns[columnName])
									break;
							}
							res = AddCommand(new CmdSetControlValue(id, Converter.CastToString(gs.SelectedRows[0].Cells[iCol].Value).TrimEnd()));
						}
						else
							res = AddCommand(new CmdSetControlValue(id, Converter.CastToString(gs.SelectedKey)));
					}
				}
				else if ((info != null) || info[0].ToString().Length > 0)
				{
					if (info[0] is Welririx.Core.Business.IComponent) // An IComponent has already checked to see if a prohibited negative number by not returning it, so we shouldn't double check it.
					{
							res = AddCommand(new CmdSetControlValue(id, ((Welririx.Core.Business.IComponent)info[0]).PrimaryKey.ToString()));
					}
					else 
					{
						// We need to examine what is coming back
						string s = info[0].ToString();
						Int32 iVal;
						bool parsed = Int32.TryParse(s, out iVal);
						if (parsed) 
						{
							// Only add the value returned if it's not prohibited
							if (iVal > 0)
							{
								res = AddCommand(new CmdSetControlValue(id, Converter.CastToString(info[0])));
							}
						}
						else  // If it's not an integer, it's something else and we should just return it
						{
							res = AddCommand(new CmdSetControlValue(id, Converter.CastToString(info[0])));
						}
					}
				}


				if (res.IsSuccess && !res.IsNoDataFound)
				{
					res = AddCommand(new CmdSetFocus(id));
				}
			}
			return res;
        }
		/// <summary>
		/// Escapes the text with XmlUtils.XmlEscapeString, then turns "---" and an encoded CR LF
		/// into &lt;BR&gt; and adds a space after each comma. It also restores apostrophes and %2f
		/// slashes and turns double-escaped entities such as &amp;amp;gt; back into &amp;gt;.
		/// </summary>
		private string unEscape(string src)
		{
			string unescaped = XmlUtils.XmlEscapeString(src).Replace("---", "<BR>");
			unescaped = unescaped.Replace(",", ", ").Replace("&apos;", "'").Replace("%2f", "/").Replace("&#xd;&#xa;", "<BR>");
			unescaped = unescaped.Replace("&amp;gt;", "&gt;").Replace("&amp;amp;", "&amp;").Replace("&amp;quot;", "&quot;");
			unescaped = unescaped.Replace("&amp;lt;", "&lt;");
			return unescaped;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Attaches Page_Load to the Load event before the base OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Joins the parts with forward slashes, turning backslashes into slashes and adding a
		/// separator only where the previous part did not end in one. Example: ("a\\b", "c") gives
		/// "a/b/c", which ResolveUrl then makes relative to the application.
		/// </summary>
		public string CreateRelativeUri(params string[] path)
		{
			StringBuilder p = new StringBuilder();
			for (int i = 0; i < path.Length; i++)
			{
				string s = path[i].Replace('\\', '/');
				if (s != "/" && i > 0)
				{
					if (p[p.Length - 1] != '/')
						p.Append('/');
				}
				p.Append(s);
			}
			return this.ResolveUrl(p.ToString());
		}

		public HttpContext GetContext()
		{
			return this.Context;
		}

		public Renderer Renderer
		{
			get { return _render; }
		}
	}
}
