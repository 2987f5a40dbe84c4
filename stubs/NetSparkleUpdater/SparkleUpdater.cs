// Stand-in for NetSparkleUpdater's SparkleUpdater (no registry here serves the library).
// It downloads the appcast and its signature, has the checker verify them and compares the newest
// enclosure's version with the program's assembly version; it installs nothing.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;

namespace NetSparkleUpdater;

public class SparkleUpdater
{
    static readonly HttpClient Http = new HttpClient();
    static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    readonly string _appcastUrl;
    readonly Ed25519Checker _checker;

    public SparkleUpdater(string appcastUrl, Ed25519Checker checker)
    {
        _appcastUrl = appcastUrl;
        _checker = checker;
    }

    public UIFactory UIFactory { get; set; }
    public bool ShowsUIOnMainThread { get; set; }
    // Only held: the stand-in installs nothing.
    public bool RelaunchAfterUpdate { get; set; }
    public string CustomInstallerArguments { get; set; }

    // Checks at once when doInitialCheck, then once a day; speaks only when a newer version is there.
    public async Task StartLoop(bool doInitialCheck)
    {
        if (!doInitialCheck)
            await Task.Delay(TimeSpan.FromDays(1));
        while (true)
        {
            await Check(false);
            await Task.Delay(TimeSpan.FromDays(1));
        }
    }

    public Task CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions) => Check(true);

    async Task Check(bool userRequest)
    {
        try
        {
            byte[] appcast = await Http.GetByteArrayAsync(_appcastUrl);
            string signature = await Http.GetStringAsync(_appcastUrl + ".signature");
            if (!_checker.VerifySignature(signature, appcast))
                throw new InvalidDataException("the appcast's signature is wrong.");
            var newest = XDocument.Load(new MemoryStream(appcast)).Descendants("item")
                .Select(item => item.Element("enclosure")).Where(enclosure => enclosure != null)
                .Select(enclosure => (Version: Version.Parse((string)enclosure.Attribute(Sparkle + "version")), Url: (string)enclosure.Attribute("url")))
                .OrderByDescending(enclosure => enclosure.Version).FirstOrDefault();
            if (newest.Version != null && newest.Version > Assembly.GetEntryAssembly().GetName().Version)
                Show(() => UIFactory.ShowUpdateAvailable(newest.Version, newest.Url));
            else if (userRequest)
                Show(UIFactory.ShowNoUpdate);
        }
        catch (Exception e)
        {
            if (userRequest)
                Show(() => UIFactory.ShowCheckFailed(e.Message));
        }
    }

    void Show(Action show)
    {
        if (ShowsUIOnMainThread)
            Application.Current.Dispatcher.Invoke(show);
        else
            show();
    }
}
