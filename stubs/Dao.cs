// Stand-in for the host's DAO library: the log helper, the web proxy setting and the properties
// manager, whose values are kept across runs in the file named by the setting MILLESSO_PROPERTIES.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Eu.Teltaza.MilleCommons.Utility;

namespace DAO.Millewin
{
    public static class DaoTools
    {
        public static DelegateLogHelper GetLogHelper(string name)
        {
            return new DelegateLogHelper(name);
        }

        /// <summary>The proxy named by the setting MILLESSO_PROXY, or none.</summary>
        public static WebProxy GetProxy(Utility.DBConnectionParams connectionParams)
        {
            string address = Environment.GetEnvironmentVariable("MILLESSO_PROXY");
            return string.IsNullOrWhiteSpace(address) ? null : new WebProxy(address);
        }
    }

    public class ManagerProxy
    {
        private static readonly ManagerProxy instance = new ManagerProxy();

        public static ManagerProxy getInstance() { return instance; }

        public PropertiesManager PropertiesManager { get; } = new PropertiesManager();
    }

    public class PropertiesManager
    {
        private static string FilePath => Environment.GetEnvironmentVariable("MILLESSO_PROPERTIES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "millesso.properties");

        public object getResourceForNation(string section, string key)
        {
            Read().TryGetValue(section + "/" + key, out string value);
            return value;
        }

        public void setResourceForNation(string section, string key, string value)
        {
            Dictionary<string, string> values = Read();
            values[section + "/" + key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, values.Select(v => v.Key + "=" + v.Value));
        }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();
        }
    }
}

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>Writes the log lines to the standard error stream.</summary>
    public class DelegateLogHelper
    {
        private readonly string name;

        public DelegateLogHelper(string name) { this.name = name; }

        public void LogInfo(string msg, Exception ex = null, string x = "")
        {
            Write("INFO", msg, ex);
        }

        public void LogError(string msg, Exception ex = null)
        {
            Write("ERROR", msg, ex);
        }

        private void Write(string level, string msg, Exception ex)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {name} {level} {msg}{(ex == null ? "" : ": " + ex.Message)}");
        }
    }
}
