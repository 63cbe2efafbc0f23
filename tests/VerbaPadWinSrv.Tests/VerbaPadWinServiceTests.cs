/*
 * Tests for the Windows service assembly. They write the XML settings file and pick a free local
 * port for it. The WCF host is then started either in-process through the protected OnStart or
 * under mono-service, and queried over BasicHttpBinding. Other tests check how settings are read,
 * the rounding helper and the installer's service settings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using VerbaPadService;
using Xunit;

namespace VerbaPadWinSrv.Tests
{
    // These tests write the one settings file that MainMod.ReadConfigura reads, so they share a class
    // and never run in parallel; the file that was there before is put back after each test.
    public class VerbaPadWinServiceTests : IDisposable
    {
        /// <summary>
        /// WriteConfig overwrites this file under the common application data folder, and Dispose
        /// restores it.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Jalridor", "VerbaPadService", "VerbaPadServiceConfig.xml");

        /// <summary>
        /// xUnit makes a new instance for each test, so this captures the file as it was before
        /// that test; null means no file existed, and Dispose then deletes it.
        /// </summary>
        private readonly string savedConfig = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : null;

        public void Dispose()
        {
            if (savedConfig != null) File.WriteAllText(ConfigFile, savedConfig);
            else File.Delete(ConfigFile);
        }

        /// <summary>
        /// The caller's fragment goes in unescaped under the root element, so it must already be
        /// well-formed XML.
        /// </summary>
        private static void WriteConfig(string elements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, "<?xml version=\"1.0\"?><VerbaPadServiceConfig>" + elements + "</VerbaPadServiceConfig>");
        }

        /// <summary>
        /// Binding loopback port 0 lets the OS pick a free port; the listener is stopped so the
        /// service can bind that port, and the port is written to the settings and returned for the
        /// client.
        /// </summary>
        private static int WriteServiceConfig(string filePath)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WriteConfig("<HostName>localhost</HostName><PortNumber>" + port + "</PortNumber><FilePath>" + filePath + "</FilePath>");
            return port;
        }

        /// <summary>
        /// Each call builds its own factory for /VerbaPadService on the port; the finally Abort
        /// tears it down whether the call returned or threw.
        /// </summary>
        private static string CallGetServerBasePath(int port)
        {
            var factory = new ChannelFactory<IVerbaPadService>(new BasicHttpBinding(),
                new EndpointAddress("http://localhost:" + port + "/VerbaPadService"));
            try { return factory.CreateChannel().GetServerBasePath(); }
            finally { factory.Abort(); }
        }

        [Fact]
        public void OnStartServesGetServerBasePathFromSettings()
        {
            int port = WriteServiceConfig("/srv/verbapad-start-test");
            var service = new VerbaPadWinService();
            // OnStart is protected, so reflection calls it directly with an empty argument array
            // instead of going through a service controller.
            typeof(VerbaPadWinService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(service, new object[] { new string[0] });
            // The private host field is read so the finally block can close it and free the port
            // for later tests.
            var host = (ServiceHost)typeof(VerbaPadWinService).GetField("host", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            try
            {
                Assert.Equal("/srv/verbapad-start-test", CallGetServerBasePath(port));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void MonoServiceStartsServesAndStopsOnSigterm()
        {
            int port = WriteServiceConfig("/srv/verbapad-mono-service-test");
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            // --no-daemon keeps mono-service in the foreground, so this Process object tracks the
            // service itself; the unique lock file keeps runs apart.
            var process = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + lockFile + " " + typeof(VerbaPadWinService).Assembly.Location) { UseShellExecute = false });
            try
            {
                string answer = null;
                // Polls up to 50 times, 200 ms apart (about 10 s), while the host is not yet
                // listening; any exception other than EndpointNotFoundException fails the test at
                // once.
                for (int i = 0; answer == null && i < 50; i++)
                {
                    try { answer = CallGetServerBasePath(port); }
                    catch (EndpointNotFoundException) { Thread.Sleep(200); }
                }
                Assert.Equal("/srv/verbapad-mono-service-test", answer);

                // mono-service sets up its SIGTERM handler only once OnStart has returned, so an early
                // SIGTERM may be lost: send it again until the service has stopped.
                for (int i = 0; !process.HasExited && i < 20; i++)
                {
                    // Sends SIGTERM through the external kill command, then gives the service up
                    // to 500 ms to exit, for at most 20 rounds.
                    Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                    process.WaitForExit(500);
                }
                Assert.True(process.HasExited);
                // A refused connection shows that stopping the service also released the port.
                Assert.Throws<SocketException>(() => new TcpClient("localhost", port));
            }
            finally
            {
                // Leaves no service process running if an assertion failed.
                if (!process.HasExited) process.Kill();
                File.Delete(lockFile);
            }
        }

        [Fact]
        public void ReadConfiguraMatchesNamesWhateverTheirCaseAndGivesEmptyForMissing()
        {
            // FILEPATH is all upper case and PortNumber is left out on purpose.
            WriteConfig("<HostName>somehost</HostName><FILEPATH>/srv/files</FILEPATH>");

            Assert.Equal("somehost", MainMod.ReadConfigura("hostname"));
            Assert.Equal("somehost", MainMod.ReadConfigura("HOSTNAME"));
            Assert.Equal("/srv/files", MainMod.GetServerBasePath());
            // A missing element gives an empty string, not null.
            Assert.Equal("", MainMod.ReadConfigura("PortNumber"));
        }

        [Fact]
        public void ArredondaValKeepsTheDecimalsAskedFor()
        {
            // The tests expect 1.052 to become 1.05 when the third argument is 0, and 1.054 to
            // become 1.06 when it is 3.
            Assert.Equal(1.0, MainMod.ArredondaVal(1.2, 0, 0));
            Assert.Equal(1.05, MainMod.ArredondaVal(1.052, 2, 0));
            Assert.Equal(1.24, MainMod.ArredondaVal(1.234, 2, 3));
            Assert.Equal(1.06, MainMod.ArredondaVal(1.054, 2, 3));
            Assert.Equal(2.0, MainMod.ArredondaVal(1.996, 2, 3));

            var culture = Thread.CurrentThread.CurrentCulture;
            // pt-PT writes decimals with a comma, so this checks that the result does not change
            // with the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
            try { Assert.Equal(1.23, MainMod.ArredondaVal(1.234, 2, 2)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ProjectInstallerInstallsVerbaPadWinSrvAsLocalSystemStartedAutomatically()
        {
            // Single throws unless exactly one type carries RunInstaller(true); that type is then
            // created with its parameterless constructor.
            var installer = typeof(VerbaPadWinService).Assembly.GetTypes()
                .Where(t => t.GetCustomAttributes(typeof(System.ComponentModel.RunInstallerAttribute), false)
                    .Cast<System.ComponentModel.RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(t => (System.Configuration.Install.Installer)Activator.CreateInstance(t)).Single();
            // The installer must hold exactly one ServiceInstaller and exactly one
            // ServiceProcessInstaller.
            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            var process = installer.Installers.OfType<ServiceProcessInstaller>().Single();

            Assert.Equal("VerbaPadWinSrv", service.ServiceName);
            Assert.Equal("JALRIDOR VerbaPadService", service.DisplayName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, process.Account);
        }
    }
}
