/*
 * Starts a local HTTP server on a free loopback port before each test and calls the public static
 * methods of the Data type nested in DatabaseRefresh through reflection. The constructor prepares
 * the shared data folder, launches python3 to serve the update-server folder beside the test
 * binaries, and waits until version.json can be downloaded. Each test then reads back through
 * Datamanager what those methods stored, and Dispose stops the server after every test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LorlaRix;
using Xunit;

namespace GarroTro.Tests
{
    /// <summary>
    /// The update steps of DatabaseRefresh against the update-server stand-in, served on 127.0.0.1
    /// by python3's http.server.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The plus sign is reflection's separator for a nested type, so this names Data inside
        /// GarroTro.DatabaseRefresh.
        /// </summary>
        private const string Data = "GarroTro.DatabaseRefresh+Data";
        private Process server;
        private string address;

        public UpdateTests()
        {
            Shared.PrepareData();
            // Binding to port 0 lets the OS choose an unused port; the listener is stopped at once
            // so python3 can bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            address = "http://127.0.0.1:" + port;
            string files = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-server");
            server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + files + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // The process gives no ready signal, so a download is retried every 20 ms for up to 10
            // s; any exception means not ready yet, and a timeout fails the test.
            Assert.True(Shared.Until(() =>
            {
                try
                {
                    Shared.Call(Data, "Download", address, "version.json");
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }, 10000), "the update-server stand-in did not start");
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the server has ended before the next test's constructor
            // starts another one.
            server.Kill();
            server.WaitForExit();
        }

        [Fact]
        public void HelpTopicsAreDownloadedStoredAndDecoded()
        {
            // The version passed in here is the value expected as the HelpVersion setting.
            Shared.Call(Data, "StoreHelpTopics", address, "7");
            Assert.Equal("7", Datamanager.GetSystemSetting("HelpVersion"));
            foreach (string topic in new[] { "Dashboard", "Options", "Profiles", "Imports", "Unit Overview", "Load Settings", "Batch Config", "Tags" })
            {
                Assert.Contains(topic, Datamanager.GetSystemHelpTopics());
                string row = Datamanager.GetSystemHelpTopic(topic);
                // Each stored topic row must be Base64 text whose decoding holds an h2 heading
                // with the topic's name.
                Assert.True((bool)Shared.Call(Data, "IsBase64String", row));
                Assert.Contains("<h2>" + topic + "</h2>", (string)Shared.Call(Data, "Base64Decode", row));
            }
        }

        [Fact]
        public void ModelsAreDownloadedWithTheirWebsiteLinks()
        {
            Shared.Call(Data, "StoreModels", address, "3");
            Assert.Equal("3", Datamanager.GetSystemSetting("ModelVersion"));
            Assert.Equal("https://www.vendor.example/dd-rn42.html", Datamanager.GetSystemModel("DD-RN42"));
        }

        [Fact]
        public void Base64IsDecodedAsUtf8AndBadTextIsRefused()
        {
            // The expected text holds non-ASCII letters, so this passes only if the decoded bytes
            // are read as UTF-8.
            Assert.Equal("<p>Grüße</p>", (string)Shared.Call(Data, "Base64Decode", "PHA+R3LDvMOfZTwvcD4="));
            Assert.True((bool)Shared.Call(Data, "IsBase64String", "PHA+R3LDvMOfZTwvcD4="));
            Assert.False((bool)Shared.Call(Data, "IsBase64String", "<p>Plain text</p>"));
        }
    }
}
