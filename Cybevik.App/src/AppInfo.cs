/*
 * Holds the product's fixed display strings and links, plus version and title text taken from the
 * running assembly.
 */
using System.Reflection;

namespace Cybevik.App;

public static class AppInfo
{
    public const string ProductName = "Cybevik";
    public const string Tagline = "Disc extract · convert · burn";
    public const string DeveloperName = "Brightfield Software";
    public const string WebsiteUrl = "https://brightfield.example";
    public const string DownloadPageUrl = "https://brightfield.example/en/portfolio/cybevik";
    public const string DownloadsBaseUrl = "https://brightfield.example/downloads/cybevik";
    public const string PrivacyPolicyUrl = "https://brightfield.example/downloads/cybevik/privacy";
    public const string TermsOfServiceUrl = "https://brightfield.example/downloads/cybevik/terms";
    public const string SupportEmail = "hello@brightfield.example";

    public static string Version =>
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";

    public static string FullTitle => $"{ProductName} {Version}";

    /// <summary>
    /// The year comes from the local clock each time the property is read.
    /// </summary>
    public static string CopyrightNotice =>
        $"© {DateTime.Now.Year} {DeveloperName}. Published at brightfield.example.";
}
