// Stand-in for NetSparkleUpdater.UI.WPF's UIFactory (no registry here serves the library):
// tells the user the outcome of a check in WPF message boxes.
using System;
using System.Diagnostics;
using System.Windows;

namespace NetSparkleUpdater.UI.WPF;

public class UIFactory
{
    internal void ShowUpdateAvailable(Version version, string url)
    {
        if (MessageBox.Show($"Version {version} is available. Download it now?", "Update", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    internal void ShowNoUpdate() => MessageBox.Show("You have the newest version.", "Update");

    internal void ShowCheckFailed(string reason) => MessageBox.Show("The update check failed: " + reason, "Update");
}
