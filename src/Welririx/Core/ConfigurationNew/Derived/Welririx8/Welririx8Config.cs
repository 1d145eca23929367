/*
 * Defines the XML shape of Welririx8.config under a Welririx8 root, plus a read-only facade over
 * its System section. XmlSerializer fills the element classes. Fields that have initializers keep
 * their defaults when the file omits them, while Providers, Monikers and RuntimeFlags.Themes stay
 * null when absent. Welririx8Config reads through Sys on each access, so changes to the element
 * object show immediately. ConfigContext hands out other sections of the same root.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.ConfigurationNew.Derived.Monikers;

namespace Welririx.Core.ConfigurationNew.Derived.Welririx8
{
    /// <summary>The system settings of Welririx8.config.</summary>
    public class Welririx8Config
    {
        /// <summary>
        /// Serialized by member name, so the runtimeMode attribute must read exactly Debug or
        /// Release.
        /// </summary>
        public enum RuntimeModes { Debug, Release }

        public Welririx8Config(Welririx8ConfigElement config)
        {
            Config = config;
        }

        public Welririx8ConfigElement Config { get; private set; }

        /// <summary>
        /// When the file has no System element, the initialized default object remains, so each
        /// setting below falls back to SystemElement's defaults.
        /// </summary>
        private SystemElement Sys { get { return Config.System; } }

        public RuntimeModes RuntimeMode { get { return Sys.RuntimeMode; } }
        public string ErrorAddress { get { return Sys.ErrorAddress; } }
        public string AdminEmail { get { return Sys.AdminEmail; } }
        public string AgencyID { get { return Sys.AgencyId; } }
        public bool AllowAutoLogin { get { return Sys.AllowAutoLogin; } }
        public bool ClaimsAuthentication { get { return Sys.ClaimsAuthentication; } }
        public bool KeepPreferences { get { return Sys.KeepPreferences; } }
        public string TicketKey { get { return Sys.TicketKey; } }
        public bool IsContextPublishingEnabled { get { return Sys.ContextPublishing; } }
        public string NetworkAccessDomain { get { return Sys.NetworkAccessDomain; } }
        public string NetworkAccessUser { get { return Sys.NetworkAccessUser; } }
        public string NetworkAccessPassword { get { return Sys.NetworkAccessPassword; } }
        public string ImageSources { get { return Sys.ImageSources; } }
        /// <summary>
        /// Resolved on each read. GetCultureInfo returns a cached, read-only culture and throws
        /// CultureNotFoundException for an unknown name.
        /// </summary>
        public CultureInfo Culture { get { return CultureInfo.GetCultureInfo(Sys.Culture); } }

        public List<string> GetProviderNames()
        {
            // A file without Providers gives an empty list. Otherwise the names come in file
            // order, and duplicates are kept.
            return Config.Providers == null ? new List<string>() : Config.Providers.Providers.Select(p => p.Name).ToList();
        }
    }

    /// <summary>
    /// The root element name the serializer expects; a document with a different root fails to
    /// deserialize.
    /// </summary>
    [XmlRoot("Welririx8")]
    public class Welririx8ConfigElement
    {
        /// <summary>
        /// Sections initialized here remain usable without null checks when the file omits them.
        /// </summary>
        [XmlElement("System")] public SystemElement System = new SystemElement();
        [XmlElement("CultureInfo")] public CultureInfoElement CultureInfo = new CultureInfoElement();
        [XmlElement("RuntimeFlags")] public RuntimeFlagsElement RuntimeFlags = new RuntimeFlagsElement();
        /// <summary>
        /// Left null when the file has no Providers or Monikers element, unlike the initialized
        /// sections.
        /// </summary>
        [XmlElement("Providers")] public ProvidersConfigElement Providers;
        [XmlElement("Monikers")] public MonikersConfig Monikers;
        [XmlElement("AutoComplete")] public AutoCompleteConfigElement AutoComplete = new AutoCompleteConfigElement();
        [XmlElement("AppletContainer")] public AppletContainerElement AppletContainer = new AppletContainerElement();
        [XmlElement("MapDrawer")] public MapDrawerConfig MapDrawer = new MapDrawerConfig();
    }

    public class SystemElement
    {
        /// <summary>
        /// Defaults to Release when the attribute is not given.
        /// </summary>
        [XmlAttribute("runtimeMode")] public Welririx8Config.RuntimeModes RuntimeMode = Welririx8Config.RuntimeModes.Release;
        /// <summary>
        /// Parsed by ResultSeverity member name; Info when absent.
        /// </summary>
        [XmlAttribute("logLevel")] public ResultSeverity LogLevel = ResultSeverity.Info;
        [XmlAttribute("logFile")] public string LogFile = "App_Data/Logs/Welririx8.log";
        [XmlAttribute("errorAddress")] public string ErrorAddress = "";
        [XmlAttribute("adminEmail")] public string AdminEmail = "";
        [XmlAttribute("agencyId")] public string AgencyId = "";
        /// <summary>
        /// The culture name that the Culture property passes to CultureInfo.GetCultureInfo.
        /// </summary>
        [XmlAttribute("culture")] public string Culture = "en-US";
        /// <summary>
        /// Boolean attributes take XML boolean values (true, false, 1, 0) and default to false when
        /// absent.
        /// </summary>
        [XmlAttribute("allowAutoLogin")] public bool AllowAutoLogin;
        [XmlAttribute("claimsAuthentication")] public bool ClaimsAuthentication;
        [XmlAttribute("keepPreferences")] public bool KeepPreferences;
        [XmlAttribute("ticketKey")] public string TicketKey = "";
        [XmlAttribute("contextPublishing")] public bool ContextPublishing;
        [XmlAttribute("pagePathDeep")] public bool PagePathDeep;
        [XmlAttribute("networkAccessDomain")] public string NetworkAccessDomain = "";
        [XmlAttribute("networkAccessUser")] public string NetworkAccessUser = "";
        [XmlAttribute("networkAccessPassword")] public string NetworkAccessPassword = "";
        [XmlAttribute("imageSources")] public string ImageSources = "";
    }

    public class CultureInfoElement
    {
        /// <summary>
        /// These are .NET custom date and time patterns: MM is the month, dd the day, and HH the
        /// hour on a 24-hour clock.
        /// </summary>
        [XmlAttribute("shortDatePattern")] public string ShortDatePattern = "MM/dd/yyyy";
        [XmlAttribute("shortTimePattern")] public string ShortTimePattern = "HH:mm";
        [XmlAttribute("phoneAreaPattern")] public string PhoneAreaPattern = "(###)";
        [XmlAttribute("phonePrefixPattern")] public string PhonePrefixPattern = "###-";
        [XmlAttribute("phoneSuffixPattern")] public string PhoneSuffixPattern = "####";
        [XmlAttribute("phoneExtensionPattern")] public string PhoneExtensionPattern = "x####";
    }

    public class RuntimeFlagsElement
    {
        /// <summary>
        /// Null when the file has no Themes element, so callers must check before calling
        /// GetDefaultTheme.
        /// </summary>
        [XmlElement("Themes")] public ThemesElement Themes;
    }

    public class ThemesElement
    {
        [XmlAttribute("defaultTheme")] public string DefaultTheme;
        [XmlElement("Theme")] public List<ThemeElement> Themes = new List<ThemeElement>();

        public ThemeElement GetDefaultTheme()
        {
            // First throws InvalidOperationException when no theme has the default name, including
            // when defaultTheme is missing. Names are compared case-sensitively.
            return Themes.First(t => t.Name == DefaultTheme);
        }
    }

    public class ThemeElement
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("package")] public string Package;
    }

    /// <summary>The applets that applet types (the tab ids of launched pages) select.</summary>
    public class AppletContainerElement
    {
        /// <summary>
        /// Repeated Applet elements map directly into this list.
        /// </summary>
        [XmlElement("Applet")] public List<AppletElement> Applets = new List<AppletElement>();
    }

    public class AppletElement
    {
        [XmlAttribute("key")] public string Key;
        [XmlAttribute("moniker")] public string Moniker;
    }

    public class ProvidersConfigElement
    {
        [XmlElement("Provider")] public List<ProviderElement> Providers = new List<ProviderElement>();
    }

    public class ProviderElement
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("database")] public string Database;
    }
}
