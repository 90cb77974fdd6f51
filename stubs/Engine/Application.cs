// Stand-in for the engine's Application, SystemInfo, SystemLanguage and Debug (printed to the console).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine;

public enum SystemLanguage
{
    Arabic, Chinese, Dutch, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Unknown
}

public static class Application
{
    private static Assembly Entry => Assembly.GetEntryAssembly();

    public static string productName => Entry?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Entry?.GetName().Name ?? "";
    public static string companyName => Entry?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
    public static string unityVersion => "stand-in";
    public static string LastOpenedUrl { get; private set; }

    // The entry assembly's version as it is built, without build metadata.
    public static string version
    {
        get
        {
            var v = Entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? Entry?.GetName().Version?.ToString() ?? "1.0.0";
            return v.IndexOf('+') is var plus and >= 0 ? v[..plus] : v;
        }
    }

    public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
    {
        "ar" => SystemLanguage.Arabic, "zh" => SystemLanguage.Chinese, "nl" => SystemLanguage.Dutch,
        "en" => SystemLanguage.English, "fr" => SystemLanguage.French, "de" => SystemLanguage.German,
        "it" => SystemLanguage.Italian, "ja" => SystemLanguage.Japanese, "ko" => SystemLanguage.Korean,
        "pt" => SystemLanguage.Portuguese, "ru" => SystemLanguage.Russian, "es" => SystemLanguage.Spanish,
        _ => SystemLanguage.Unknown
    };

    public static void OpenURL(string url)
    {
        LastOpenedUrl = url;
        Console.Out.WriteLine("OpenURL: " + url);
    }

    public static void Quit() => EngineHost.Quit();
}

public static class SystemInfo
{
    public static string operatingSystem => RuntimeInformation.OSDescription;
    public static string deviceModel => ReadLine("/sys/devices/virtual/dmi/id/product_name", null) ?? RuntimeInformation.OSArchitecture + " PC";
    public static string deviceName => Environment.MachineName;
    public static string processorType => ReadLine("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
    public static int processorCount => Environment.ProcessorCount;
    public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    public static string graphicsDeviceName => "none";
    public static int graphicsMemorySize => 0;

    // First line of a file, or the value of the first "key : value" line starting with key.
    private static string ReadLine(string path, string key)
    {
        try
        {
            var lines = File.ReadLines(path);
            var line = key is null ? lines.FirstOrDefault() : lines.FirstOrDefault(l => l.StartsWith(key))?.Split(':', 2)[1];
            return string.IsNullOrWhiteSpace(line) ? null : line.Trim();
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine("[Log] " + message);
    public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + message);
    public static void LogError(object message) => Console.Out.WriteLine("[Error] " + message);
    public static void LogException(Exception exception) => Console.Out.WriteLine("[Exception] " + exception);
}
