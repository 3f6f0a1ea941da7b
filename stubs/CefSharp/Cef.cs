// Stand-in for CefSharp's start-up types (Cef, CefSettings, schemes): the settings are only kept,
// since no Chromium runs here.
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity
    {
        Disable = 99,
    }

    public interface ISchemeHandlerFactory
    {
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public string DomainName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public class CefSettings
    {
        public List<CefCustomScheme> CefCustomSchemes { get; } = new List<CefCustomScheme>();
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public LogSeverity LogSeverity { get; set; }
        public string Locale { get; set; }

        public void RegisterScheme(CefCustomScheme scheme)
        {
            CefCustomSchemes.Add(scheme);
        }
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }
        public static CefSettings Settings { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            Settings = settings;
            IsInitialized = true;
            return true;
        }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }
}

namespace CefSharp.SchemeHandler
{
    /// <summary>
    /// Stand-in for the factory that serves a folder under a host name: nothing loads pages here.
    /// </summary>
    public class FolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public FolderSchemeHandlerFactory(string rootFolder, string hostName, string defaultPage)
        {
        }
    }
}
