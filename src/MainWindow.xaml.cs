/*
 * Runs a borderless WPF control window for one fixed remote host. At start, a background ping
 * colours the host status light and an update checker starts its loop. Login opens and closes one
 * SSH connection to check the name and password. The login controls then keep those credentials,
 * and every later command reads them again. Each command runs over its own short SSH connection,
 * and the server panel's status light and buttons are set from the text that command prints. Host
 * keys are accepted only when they match an entry in the user's known_hosts file.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.IO;
using System.Linq;
using System;
using System.Threading.Tasks;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;
using System.Diagnostics;

namespace BeldeNix;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    
    public MainWindow()
    {
        InitializeComponent();
        // The ping can block, so it runs on a pool thread. Its result reaches the status light
        // only through the Dispatcher.
        Task.Run(statusCheck);
        // Updates must carry a valid Ed25519 signature that checks against the key in the named
        // public key file. Strict mode rejects unsigned updates.
        SparkleUpdater _sparkle = new SparkleUpdater(
            "http://vserver.example:8080/server-tool/appcast.xml",
            new Ed25519Checker(SecurityMode.Strict, null, "NetSparkle_Ed25519.pub"))
        {
            UIFactory = new UIFactory(),
            RelaunchAfterUpdate = false,
            CustomInstallerArguments = "",
            ShowsUIOnMainThread = true
        };
     
        // Passing true makes the loop check for updates at once instead of waiting one interval.
        _sparkle.StartLoop(true);

    }
    private void Dragger_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // The window is dragged by the left button only, since DragMove must be called while
            // that button is held down.
            DragMove();
        }
    }
    void statusCheck()
    {
        try
        {
            using Ping ping = new Ping();
            // If the ping fails without throwing, for example on a timeout, neither branch runs
            // and the light keeps its XAML colour.
            PingReply pingReply = ping.Send("vserver.example");
            if (pingReply.Status == IPStatus.Success)
            {
                Dispatcher.InvokeAsync(
                () => {
                    // Each colour has alpha 100 of 255. The brush runs from the first colour to
                    // the second at a 90 degree angle, a vertical gradient.
                    rootStatusLED.Foreground = new LinearGradientBrush(Color.FromArgb(100, 0, 255, 45), Color.FromArgb(100, 38, 95, 48), 90);
                });
            }
        }
        catch
        {
            // Any exception, such as a name that cannot be resolved, turns the light blue.
            Dispatcher.InvokeAsync(
                () => {
                    rootStatusLED.Foreground = new LinearGradientBrush(Color.FromArgb(100, 0, 0, 255), Color.FromArgb(100, 38, 38, 95), 90);
                });
        }
    }
    void loginStart()
    {
        string textBoxValue = textBoxLoginName.Text;
        string passwordBoxValue = passwordBoxLoginPassword.Password;
        string host = "vserver.example";
        Console.WriteLine("Dispatcher gestartet!");
        if (!string.IsNullOrEmpty(textBoxValue) && !string.IsNullOrEmpty(passwordBoxValue))
        {
            // Spaces are removed from the name, so "ad min" becomes "admin". A name made only of
            // spaces becomes empty and fails the next check.
            string login = textBoxValue.Replace(" ", "");
            if (login.Length > 0 && passwordBoxValue.Length > 0)
            {
                // connect to SSH server and create new SSH client object
                using (var client = new SshClient(host, login, passwordBoxValue))
                {
                    // The handler is attached before Connect so that the key is checked during the
                    // handshake. A rejected key makes Connect throw a non-authentication error,
                    // and the first catch shows its message.
                    client.HostKeyReceived += checkHostKey;

                    try
                    {
                        // Establish SSH connection
                        client.Connect();
                        Console.WriteLine("Client verbunden!");
                        // The connection only proves that the credentials work. Commands later
                        // open their own connections.
                        client.Disconnect();
                        // The name with spaces removed is written back, because exec_SSH and the
                        // stop button rule read the login text box.
                        textBoxLoginName.Text = login;
                        loggedIn();
                    }
                    catch (Exception ex) when (ex is not SshAuthenticationException)
                    {
                        MessageBox.Show(ex.Message, "SSH");
                    }
                    catch
                    {
                        // This handler runs on the UI thread, so Invoke runs the update at once.
                        // Only authentication failures reach this point and show the wrong-login
                        // label.
                        Dispatcher.Invoke(() => {
                            lblWrongLogin.Visibility = Visibility.Visible;

                        });
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(() => {

                    lblWrongLogin.Visibility = Visibility.Visible;

                });
            }
        }
        else
        {
            Dispatcher.Invoke(() => {

                lblWrongLogin.Visibility = Visibility.Visible;

            });
        }
    }

    public string exec_SSH(string cmd)
    {
        // The credentials come from UI controls, so this method must be called on the UI thread.
        string textBoxValue = textBoxLoginName.Text;
        string passwordBoxValue = passwordBoxLoginPassword.Password;
        string host = "vserver.example";
        try
        {
            using (var client = new SshClient(host, textBoxValue, passwordBoxValue))
            {
                client.HostKeyReceived += checkHostKey;
                // Establish SSH connection
                client.Connect();
                Trace.WriteLine("Client verbunden!");

                using (SshCommand sc = client.CreateCommand(cmd))
                {
                    Console.Write(sc.Execute());
                    string result = sc.Result;
                    Trace.WriteLine(result);
                    Trace.WriteLine("Command executed.");
                    client.Disconnect();
                    Trace.WriteLine("Client getrennt!");
                    // The command's standard output is returned. Callers test it for fixed
                    // phrases.
                    return result;
                }

            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SSH");
            // On any failure the error is shown and an empty string is returned, so callers'
            // Contains checks fail and they take their not-running or no-op path.
            return "";
        }
    }

    // Trusts the server only with a host key that stands for vserver.example in the user's known_hosts.
    void checkHostKey(object sender, HostKeyEventArgs e)
    {
        // The file is the OpenSSH known_hosts file in the user's profile folder. If it is missing,
        // CanTrust is false.
        string knownHosts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
        string hostKey = Convert.ToBase64String(e.HostKey);
        e.CanTrust = File.Exists(knownHosts) && File.ReadLines(knownHosts)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Any(fields => fields.Length > 2 && fields[0].Split(',').Contains("vserver.example") && fields[2] == hostKey);
    }

    void statusCheckTS()
    {   
        string cmd = "/home/ts3server/ts3server_startscript.sh status";
        string text = exec_SSH(cmd);
        // An SSH failure yields "", which also gives the red not-running light.
        if (text.Contains("Server is running"))
            {
                tsStatusLED.Foreground = new LinearGradientBrush(Color.FromArgb(100, 33, 223, 51), Color.FromArgb(100, 20, 159, 34), 90);
                Trace.WriteLine("Server is really really running");
            }
            else
            {
                tsStatusLED.Foreground = new LinearGradientBrush(Color.FromArgb(100, 255, 50, 0), Color.FromArgb(100, 164, 33, 0), 90);
                Trace.WriteLine("Server isnt running");
            }

        
    }

    /// <summary>
    /// loggedIn and loggedOut set the same controls to opposite states. Any control added to one
    /// must also be handled in the other.
    /// </summary>
    void loggedIn()
    {
        textBoxLoginName.Visibility = Visibility.Hidden;
        passwordBoxLoginPassword.Visibility = Visibility.Hidden;
        lblHeader.Visibility = Visibility.Hidden;
        lblLoginName.Visibility = Visibility.Hidden;
        lblLoginPassword.Visibility = Visibility.Hidden;
        btnLogin.Visibility = Visibility.Hidden;
        btnLogin.IsEnabled = false;
        lblWrongLogin.Visibility = Visibility.Hidden;
        btnLogout.Visibility = Visibility.Visible;
        verticalButtonsVisibility(true);
        // The server panel starts closed. This also resets the stop button to disabled before any
        // root check.
        tsSelected(false);
        btnLoggedInAs.Visibility = Visibility.Visible;
        btnLoggedInAs.Content = "Logged in as " + textBoxLoginName.Text;
    }

    void loggedOut()
    {
        textBoxLoginName.Visibility = Visibility.Visible;
        // The name and password are cleared on logout, so later SSH calls have no stored
        // credentials.
        textBoxLoginName.Clear();
        passwordBoxLoginPassword.Visibility = Visibility.Visible;
        passwordBoxLoginPassword.Clear();
        lblHeader.Visibility = Visibility.Visible;
        lblLoginName.Visibility = Visibility.Visible;
        lblLoginPassword.Visibility = Visibility.Visible;
        btnLogin.Visibility = Visibility.Visible;
        btnLogin.IsEnabled = true;
        lblWrongLogin.Visibility = Visibility.Hidden;
        btnLogout.Visibility = Visibility.Hidden;
        verticalButtonsVisibility(false);
        tsSelected(false);
        btnLoggedInAs.Visibility = Visibility.Hidden;
        btnLoggedInAs.Content = "";
    }

    void tsSelected(bool sel)
    {
        if (sel)
        {
            loggedInBGlower.Visibility = Visibility.Visible;
            loggedInBGupper.Visibility = Visibility.Visible;
            lbltsStatus.Visibility = Visibility.Visible;
            tsStatusLED.Visibility = Visibility.Visible;
            lblTSServerControl.Visibility = Visibility.Visible;
            btnTSRestart.Visibility = Visibility.Visible;
            btnTSStop.Visibility = Visibility.Visible;
            if (textBoxLoginName.Text == "root")
            {
                // The stop button is enabled only when the name is "root". For every other user it
                // stays disabled from the last tsSelected(false).
                btnTSStop.IsEnabled = true;
            }
            // The panel button stays disabled while the panel is open, so it cannot be clicked
            // again until tsSelected(false).
            btnTS3.IsEnabled = false;
        }
        else
        {
            loggedInBGlower.Visibility = Visibility.Hidden;
            loggedInBGupper.Visibility = Visibility.Hidden;
            lbltsStatus.Visibility = Visibility.Hidden;
            tsStatusLED.Visibility = Visibility.Hidden;
            lblTSServerControl.Visibility = Visibility.Hidden;
            btnTSRestart.Visibility = Visibility.Hidden;
            btnTSStop.Visibility = Visibility.Hidden;
            btnTSStop.IsEnabled = false;
            btnTS3.IsEnabled = true;
        }
    }

    void verticalButtonsVisibility(bool vis)
    {
        if (vis)
        {
            btnTS3.Visibility = Visibility.Visible;
            btnE1.Visibility = Visibility.Visible;
            btnE2.Visibility = Visibility.Visible;
            btnE3.Visibility = Visibility.Visible;
            btnE4.Visibility = Visibility.Visible;
        }
        else
        {
            btnTS3.Visibility = Visibility.Hidden;
            btnE1.Visibility = Visibility.Hidden;
            btnE2.Visibility = Visibility.Hidden;
            btnE3.Visibility = Visibility.Hidden;
            btnE4.Visibility = Visibility.Hidden;

        }
    }
    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        loginStart();
    }

    private void btnLogout_Click(object sender, RoutedEventArgs e)
    {
        loggedOut();
    }

    private void btnTS3_Click(object sender, RoutedEventArgs e)
    {
        tsSelected(true);
        statusCheckTS();

    }

    private async void btnTSRestart_Click(object sender, RoutedEventArgs e)
    {
        string cmd = @"su --session-command ""/home/ts3server/ts3server_startscript.sh restart"" tsserver";
        if (exec_SSH(cmd).Contains("Starting the TeamSpeak 3 server")) { 
            btnTSRestart.IsEnabled = false ;
            // The restart button stays disabled for 15 seconds while the server starts, then the
            // status is checked again. If the output lacks the start phrase, nothing in the UI
            // changes.
            await Task.Delay(15000);
            statusCheckTS();
            btnTSRestart.IsEnabled = true ;
        }
    }

    private void btnTSstop_Click(object sender, RoutedEventArgs e)
    {
        string cmd = @"su --session-command ""/home/ts3server/ts3server_startscript.sh stop"" tsserver";
        if (exec_SSH(cmd).Contains("Stopping the TeamSpeak 3 server"))
        {
            statusCheckTS();
        }
    }

    private void btnUpdateCheck_Click(object sender, RoutedEventArgs e)
    {
        // This updater is separate from the one in the constructor. Passing false to
        // CheckForUpdatesAtUserRequest shows the check's result in the updater UI.
        SparkleUpdater _sparkle = new SparkleUpdater(
            "http://vserver.example:8080/server-tool/appcast.xml",
            new Ed25519Checker(SecurityMode.Strict, null, "NetSparkle_Ed25519.pub"))
        {
            UIFactory = new UIFactory(),
            RelaunchAfterUpdate = false,
            CustomInstallerArguments = "",
            ShowsUIOnMainThread = true
        };
        _sparkle.CheckForUpdatesAtUserRequest(false);
    }
}
