/*
 * Holds the process-wide state loaded from the configuration file: system settings, config
 * context, moniker table, string resources, log settings, and data providers keyed by name.
 * Initialize must run first, because the other members read what it stores. Every log write goes
 * through LogEntry, which filters by the configured level and appends to the file under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.Monikers;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>
    /// The running application: its settings (Welririx8.config under the web root), its data providers and its log.
    /// </summary>
    public static class ServerApplication
    {
        public const string ConfigFileName = "Welririx8.config";

        private static readonly object s_LogLock = new object();
        private static Dictionary<string, CDBProvider> s_Providers = new Dictionary<string, CDBProvider>();
        private static ResultSeverity s_LogLevel = ResultSeverity.Info;
        private static string s_LogFile;

        public static string Path { get; private set; }
        public static bool IsInitialized { get; private set; }
        public static Welririx8Config SysConfig { get; private set; }
        public static ConfigContext ConfigContext { get; private set; }
        public static MonikersConfig MonkConfig { get; private set; }
        public static StringResources Strings { get; private set; }
        public static bool IsPagePathDeep { get { return SysConfig.Config.System.PagePathDeep; } }

        public static Result Initialize(string webPath)
        {
            Path = webPath;
            IsInitialized = false;
            // The default log path is set before loading, so a failure to read the configuration
            // can still be logged.
            s_LogFile = System.IO.Path.Combine(webPath, "App_Data", "Logs", "Welririx8.log");
            try
            {
                Welririx8ConfigElement root;
                using (var stream = File.OpenRead(System.IO.Path.Combine(webPath, ConfigFileName)))
                    root = (Welririx8ConfigElement)new XmlSerializer(typeof(Welririx8ConfigElement)).Deserialize(stream);

                SysConfig = new Welririx8Config(root);
                ConfigContext = new ConfigContext(root);
                MonkConfig = root.Monikers ?? new MonikersConfig();
                Strings = new StringResources();
                s_LogLevel = root.System.LogLevel;
                s_LogFile = System.IO.Path.Combine(webPath, root.System.LogFile);

                // Providers are built in a new dictionary and swapped in at the end, so a failure
                // while building them keeps the previous set; a later provider with a repeated
                // name replaces the earlier one.
                var providers = new Dictionary<string, CDBProvider>();
                if (root.Providers != null)
                    foreach (var p in root.Providers.Providers)
                        providers[p.Name] = new CDBProvider(p.Name, System.IO.Path.Combine(webPath, p.Database));
                s_Providers = providers;
            }
            catch (Exception ex)
            {
                // Critical is the highest severity, so this entry passes every defined log level.
                // Values assigned before the failure stay in place, while IsInitialized stays
                // false.
                var failed = new Result(ApplicationError.CONFIG_LOAD_ERROR, ResultSeverity.Critical,
                    new ApplicationException("Unable to load " + ConfigFileName + ": " + ex.Message, ex));
                LogEntry("ServerApplication.Initialize", failed);
                return failed;
            }
            IsInitialized = true;
            return Result.Success;
        }

        public static Result GetProvider(string name, ref CDBProvider provider)
        {
            // On a miss, TryGetValue sets provider to null; a null name fails before any lookup.
            if (name == null || !s_Providers.TryGetValue(name, out provider))
                return new Result(ApplicationError.CONFIG_LOAD_ERROR, ResultSeverity.Error, "Unknown data provider " + name);
            return Result.Success;
        }

        public static Result NewUserComponent(CDBProvider provider, ref IAccessUser user)
        {
            user = new AccessUser(provider);
            return Result.Success;
        }

        /// <summary>A component of the moniker (from the moniker table) for the user's provider.</summary>
        public static IComponent NewComponent(string moniker, IAccessUser user)
        {
            MonikerElement config = MonkConfig.Find(moniker);
            if (config == null)
                throw new ArgumentException("Unknown component moniker " + moniker);
            return new Component(config, user);
        }

        public static bool IsLogging(ResultSeverity severity)
        {
            // Example: at level Info (2), Verbose (1) is dropped and Warning (4) is written.
            return severity >= s_LogLevel;
        }

        public static void LogEntry(string source, ResultSeverity severity, long number, string message)
        {
            if (!IsLogging(severity) || s_LogFile == null)
                return;
            // The lock keeps entries from concurrent requests from interleaving in the file; the
            // directory is created on each write if it is missing.
            lock (s_LogLock)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(s_LogFile));
                // Writes one tab-separated line: local time with milliseconds, severity, source,
                // number and message.
                File.AppendAllText(s_LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}{5}",
                    DateTime.Now, severity, source, number, message, Environment.NewLine));
            }
        }

        public static void LogEntry(string source, int severity, int number, string message)
        {
            LogEntry(source, (ResultSeverity)severity, (long)number, message);
        }

        public static void LogEntry(string source, Result result)
        {
            // When the result holds an exception, its full text follows the message on new lines.
            LogEntry(source, result.Severity, result.Number,
                result.Exception != null ? result.Message + Environment.NewLine + result.Exception : result.Message);
        }
    }
}
