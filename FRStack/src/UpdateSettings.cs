using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using FRStack.Properties;

namespace FRStack.AutoUpdater
{
    public enum RemindLaterFormat
    {
        Minutes,
        Hours,
        Days
    }
}

/// <summary>
/// Update check. The update information is read from the address in the appSettings key
/// "updateUrl", an XML document
/// &lt;item&gt;&lt;version&gt;1.2.3.4&lt;/version&gt;&lt;url&gt;installer&lt;/url&gt;&lt;changelog&gt;page&lt;/changelog&gt;&lt;/item&gt;.
/// With no address set, none reachable or an incomplete document, no update is found. A version
/// newer than the running one opens UpdateReminderForm, unless the user skipped that version or
/// asked to be reminded later (then the reminder is scheduled).
/// </summary>
public static class UpdateSettings
{
    public static string AppCastURL = ConfigurationManager.AppSettings["updateUrl"];

    public static string DialogTitle = "Update available";

    public static string AppTitle = new FRStack.AssemblyInfo(Assembly.GetExecutingAssembly()).ProductTitle;

    public static Version InstalledVersion = Assembly.GetExecutingAssembly().GetName().Version;

    public static Version LatestVersion;

    public static string DownloadURL;

    public static string ChangelogURL;

    public static bool OpenDownloadPage = false;

    public static bool LetUserSelectRemindLater = true;

    public static FRStack.AutoUpdater.RemindLaterFormat RemindLaterTimeSpan = FRStack.AutoUpdater.RemindLaterFormat.Days;

    public static int RemindLaterAt = 2;

    /// <summary>
    /// Runs the check on its own STA thread (the reminder's browser needs one); the reminder form
    /// is shown modal there.
    /// </summary>
    public static void Start()
    {
        Thread thread = new Thread(Check) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    private static void Check()
    {
        if (string.IsNullOrEmpty(AppCastURL))
            return;

        try
        {
            XmlDocument doc = new XmlDocument();
            using (WebClient client = new WebClient())
            {
                doc.LoadXml(client.DownloadString(AppCastURL));
            }
            XmlElement item = doc["item"];
            LatestVersion = new Version(item["version"].InnerText.Trim());
            DownloadURL = item["url"].InnerText.Trim();
            ChangelogURL = item["changelog"].InnerText.Trim();
        }
        catch (Exception ex)
        {
            Debug.WriteLine(ex.Message);
            return;
        }

        if (LatestVersion <= InstalledVersion)
            return;

        if (Settings.Default.AUVersion == LatestVersion.ToString())
        {
            if (Settings.Default.AUSkip)
                return;
            if (Settings.Default.AURemindLater > DateTime.Now)
            {
                new UpdateReminderForm(true).ScheduleReminder(Settings.Default.AURemindLater);
                return;
            }
        }

        new UpdateReminderForm(false).ShowDialog();
    }

    public static void DownloadUpdate()
    {
        new DownloadForm(DownloadURL).ShowDialog();
    }
}
