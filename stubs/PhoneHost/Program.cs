// Stand-in for the phone's part in starting the app: it reads the app's WMAppManifest.xml, starts the
// RadioService stand-in when none runs, registers the audio agent the manifest names with the player,
// creates the App on the UI thread, navigates to the default page and runs until the app terminates.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.BackgroundAudio;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The tracker's host is fixed in its code: its requests go through the service as a proxy.
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://localhost:80");
            Environment.SetEnvironmentVariable("NO_PROXY", "localhost");
            if (!IsServiceRunning())
            {
                RadioService.Server.EnsureRunning();
            }

            Application app = Launch(null);

            // Ctrl+C or a kill ends the host too: the in-process service's web host only stops itself on them.
            var stopped = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => stopped.Set()))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => stopped.Set()))
            {
                while (!app.IsTerminated && !stopped.Wait(100))
                {
                }
            }

            // The phone ends the app's process, whatever threads it still runs (the client's worker queue).
            Environment.Exit(0);
        }

        /// <summary>The manifest's default page.</summary>
        private static string DefaultPage
        {
            get { return Manifest().Descendants("DefaultTask").First().Attribute("NavigationPage").Value; }
        }

        /// <summary>
        /// Runs the app in its install folder, as the phone does, registers the agent, then creates the App on the
        /// UI thread and opens the page (the default one when null).
        /// </summary>
        public static Application Launch(string page)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            XElement agent = Manifest().Descendants("BackgroundServiceAgent").First(a => (string)a.Attribute("Specifier") == "AudioPlayerAgent");
            BackgroundAudioPlayer.AgentType = Type.GetType((string)agent.Attribute("Type") + ", " + (string)agent.Attribute("Source"), true);
            string target = page ?? DefaultPage;
            var created = new TaskCompletionSource<Application>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var app = new Ixmezo.App();
                Ixmezo.App.RootFrame.Navigate(new Uri(target, UriKind.Relative));
                created.SetResult(app);
            });
            return created.Task.Result;
        }

        private static XDocument Manifest()
        {
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
        }

        /// <summary>True when something (a RadioService of another process) already answers on localhost:443.</summary>
        private static bool IsServiceRunning()
        {
            try
            {
                using (var client = new TcpClient("localhost", 443))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
