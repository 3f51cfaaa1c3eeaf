/*
 * Headless tests of the video-server wizard against a StandInVideoServer HttpListener, started on
 * a free local port for each test and closed in Dispose. The server is configured with a password,
 * name, serial, channel count, version and sticker. The tests check what the first stage shows on
 * connect, its three failure cases, what the new-update stage shows, which licence files the
 * continue stage accepts, and that the finish stage ends on the server's refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DominationLicenseUpdater.ViewModels.VideoServer;
using VideoServer;
using Xunit;

namespace DominationLicenseUpdater.Tests
{
    public class VideoServerWizardTests : IDisposable
    {
        private readonly HttpListener _server;
        private readonly string _address;

        public VideoServerWizardTests()
        {
            // Each test instance gets its own port, so tests do not share a listener.
            var port = FreePort();
            _address = $"127.0.0.1:{port}";
            // Values the server answers with; "secret" is the password the tests connect with, and
            // the other values reappear in the assertions below.
            _server = StandInVideoServer.Start(port, new Dictionary<string, string>
            {
                ["password"] = "secret", ["name"] = "Склад", ["serial"] = "SN-42", ["channels"] = "32",
                ["version"] = "5.1", ["sticker"] = "ST-777"
            });
        }

        public void Dispose()
        {
            _server.Close();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read back and released at
        /// once, leaving an address where nothing listens until a server takes it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Mirrors the view: sets both fields and runs ConnectCommand with SelectedServer; awaiting
        /// the observable, possible through System.Reactive.Linq, waits for the connect to finish.
        /// </summary>
        private static async Task Connect(FirstStageViewModel stage, string address, string password)
        {
            stage.ServerAddress = address;
            stage.Password = password;
            await stage.ConnectCommand.Execute(stage.SelectedServer);
        }

        /// <summary>
        /// The video-server wizard opened from the main window, connected and past its first stage.
        /// </summary>
        private async Task<MainVideoServerUpdateViewModel> OpenConnectedWizard(bool isNewOperation)
        {
            var menu = TestApp.OpenMainWindow();
            menu.NextOnPageVsCommand.Execute().Subscribe();
            var wizard = (MainVideoServerUpdateViewModel)menu.CurrentViewModel;
            var first = (FirstStageViewModel)wizard.CurrentStage;
            // Chosen before connecting; Next reads it to pick the following stage.
            first.IsNewOperation = isNewOperation;
            await Connect(first, _address, "secret");
            // Next is enabled by the successful connect just awaited, so the command moves on.
            wizard.NextCommand.Execute().Subscribe();
            return wizard;
        }

        [AvaloniaFact]
        public async Task ConnectShowsTheServerAndNextOpensTheChosenStage()
        {
            var stage = new FirstStageViewModel(null);
            await Connect(stage, _address, "secret");

            // The server's values map onto the description, with the channels string "32" read as
            // the number 32.
            Assert.Equal(("Склад", 32, "SN-42", "5.1"),
                (stage.ServerInfo.Name, stage.ServerInfo.ChannelCount, stage.ServerInfo.SerialNumber, stage.ServerInfo.Version));
            Assert.True(stage.IsServerInfoVisible);
            Assert.NotEqual("", stage.SuccessMessage);
            // The address is remembered in the shared list after a successful connect.
            Assert.Contains(_address, stage.Servers);
            Assert.True(stage.CanNext);

            // Each call opens a fresh wizard from a new menu; the flag alone decides which stage
            // follows.
            Assert.IsType<NewUpdateStageViewModel>((await OpenConnectedWizard(true)).CurrentStage);
            Assert.IsType<ContinueUpdatingStageViewModel>((await OpenConnectedWizard(false)).CurrentStage);
        }

        [AvaloniaFact]
        public async Task ConnectReportsAMalformedAddressAWrongPasswordAndNoServer()
        {
            var stage = new FirstStageViewModel(null);
            stage.ServerAddress = _address;
            // With no password, CanConnect is false even though the address is set.
            Assert.False(stage.CanConnect);

            // Three failures: an address without a port, a wrong password, and a free port with no
            // listener; each must leave an error, no server info and Next off.
            foreach (var (address, password) in new[] { ("127.0.0.1", "secret"), (_address, "wrong"), ($"127.0.0.1:{FreePort()}", "secret") })
            {
                await Connect(stage, address, password);
                Assert.NotEqual("", stage.ErrorMessage);
                Assert.False(stage.IsServerInfoVisible);
                Assert.False(stage.CanNext);
            }

            // A wrong password gives exactly this message, with no connection prefix.
            await Connect(stage, _address, "wrong");
            Assert.Equal("Неверный пароль.", stage.ErrorMessage);
        }

        [AvaloniaFact]
        public async Task NewUpdateShowsTheServerAndItsLicenceRequest()
        {
            var stage = (NewUpdateStageViewModel)(await OpenConnectedWizard(true)).CurrentStage;

            // With no title passed, the label uses the server's name followed by the address.
            Assert.Equal($"Склад ({_address})", stage.ServerDescriptionViewModel.DisplayName);
            // The encoded licence info is base64 of UTF-8 text that contains the server's serial.
            Assert.Contains("SN-42", Encoding.UTF8.GetString(Convert.FromBase64String(stage.LicenseInfoEncodedString)));
        }

        [AvaloniaFact]
        public async Task ContinueLoadsOnlyANonEmptyReadableLicenceFile()
        {
            var stage = (ContinueUpdatingStageViewModel)(await OpenConnectedWizard(false)).CurrentStage;
            // GetTempFileName creates an empty file, so the first load hits the empty-file case.
            var file = Path.GetTempFileName();
            try
            {
                stage.LoadLicenseFile(file);
                Assert.False(stage.IsVideoLicenseUploaded);
                Assert.NotEqual("", stage.InfoText);

                // A path that does not exist goes through the read-error branch and leaves Next
                // off.
                stage.LoadLicenseFile(file + ".missing");
                Assert.False(stage.CanNext);
                Assert.NotEqual("", stage.InfoText);

                // Once the file has content, its exact text is kept and Next is enabled.
                File.WriteAllText(file, "LICENSE");
                stage.LoadLicenseFile(file);
                Assert.Equal("LICENSE", stage.LicenseText);
                Assert.True(stage.IsVideoLicenseUploaded);
                Assert.True(stage.CanNext);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [AvaloniaFact]
        public async Task FinishShowsTheServersRefusalAsTheLastStage()
        {
            var wizard = await OpenConnectedWizard(false);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "LICENSE");
            ((ContinueUpdatingStageViewModel)wizard.CurrentStage).LoadLicenseFile(file);
            // The text has already been read into the stage, so the file can be deleted before
            // moving on.
            File.Delete(file);
            wizard.NextCommand.Execute().Subscribe();
            var stage = (FinishUpdatingStageViewModel)wizard.CurrentStage;

            // The finish stage sends on its own after construction, so the test waits for
            // IsUpdating to drop; the server refuses this licence, which leaves only an error.
            TestApp.WaitUntil(() => !stage.IsUpdating);
            Assert.Contains("не может проверить", stage.ErrorMessage);
            Assert.Equal("", stage.SuccessMessage);
            Assert.True(stage.IsLastStage);
        }
    }
}
