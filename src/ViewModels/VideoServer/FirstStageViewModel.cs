/*
 * Collects a server address and password, asks the video server for its description and encoded
 * licence info, and keeps the parsed connection for the later stages. A successful connect fills
 * ServerInfo, records the address in a list shared by all instances and enables Next. Any failure
 * leaves an error message, no server info and Next disabled. Next passes the description, the
 * encoded string and the connection to the new-update stage, or only the connection to the
 * continue stage, depending on IsNewOperation.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using DominationLicenseUpdater.Infrastructure;
using ReactiveUI;

namespace DominationLicenseUpdater.ViewModels.VideoServer
{
    /// <summary>
    /// Stage where the user connects to a video server by address and password; Next is enabled
    /// once the server has answered with its description.
    /// </summary>
    internal class FirstStageViewModel : StageViewModel
    {
        // The addresses connected to in this run, offered again by every wizard opened after.
        private static readonly ObservableCollection<string> ConnectedServers = new ObservableCollection<string>();

        /// <summary>
        /// Assigned only on a successful connect, just before Next is enabled.
        /// </summary>
        private ConnectionInfo _connectionInfo;
        /// <summary>
        /// Second part of the server's licence-info answer, passed to the new-update stage; the
        /// tests decode it as base64 UTF-8 text that carries the server's serial.
        /// </summary>
        private string _licenseInfoEncodedString;

        #region IsNewOperation

        /// <summary>
        /// True leads Next to the new-update stage, false to the continue stage.
        /// </summary>
        private bool _isNewOperation = true;

        public bool IsNewOperation
        {
            get => _isNewOperation;
            set => this.RaiseAndSetIfChanged(ref _isNewOperation, value);
        }

        #endregion

        #region ServerAddress

        private string _serverAddress = "";

        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                // SelectedServer mirrors this address and CanConnect depends on it, so both are
                // announced with each change.
                this.RaiseAndSetIfChanged(ref _serverAddress, value);
                this.RaisePropertyChanged(nameof(SelectedServer));
                this.RaisePropertyChanged(nameof(CanConnect));
            }
        }

        /// <summary>
        /// Alias of ServerAddress; the tests pass it as the ConnectCommand parameter.
        /// </summary>
        public string SelectedServer => ServerAddress;

        #endregion

        #region Password

        private string _password = "";

        public string Password
        {
            get => _password;
            set
            {
                this.RaiseAndSetIfChanged(ref _password, value);
                this.RaisePropertyChanged(nameof(CanConnect));
            }
        }

        #endregion

        #region Servers

        public ObservableCollection<string> Servers => ConnectedServers;

        /// <summary>
        /// -1 means no entry is picked.
        /// </summary>
        private int _selectedServerIndex = -1;

        public int SelectedServerIndex
        {
            get => _selectedServerIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedServerIndex, value);
                // An index outside the list, such as -1 when the selection is cleared, changes
                // only the index; a valid one copies that address and closes the drop-down.
                if (value >= 0 && value < Servers.Count)
                {
                    ServerAddress = Servers[value];
                    IsServerListOpen = false;
                }
            }
        }

        private bool _isServerListOpen;

        public bool IsServerListOpen
        {
            get => _isServerListOpen;
            set => this.RaiseAndSetIfChanged(ref _isServerListOpen, value);
        }

        #endregion

        #region ServerInfo

        private ServerDescription _serverInfo;

        public ServerDescription ServerInfo
        {
            get => _serverInfo;
            private set
            {
                this.RaiseAndSetIfChanged(ref _serverInfo, value);
                this.RaisePropertyChanged(nameof(IsServerInfoVisible));
            }
        }

        /// <summary>
        /// Computed from ServerInfo, whose setter announces this change.
        /// </summary>
        public bool IsServerInfoVisible => ServerInfo != null;

        #endregion

        #region Messages

        private string _successMessage = "";

        public string SuccessMessage
        {
            get => _successMessage;
            private set => this.RaiseAndSetIfChanged(ref _successMessage, value);
        }

        private string _errorMessage = "";

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        #endregion

        #region ConnectCommand

        /// <summary>
        /// The address needs non-whitespace text, while the password only has to be non-empty, so a
        /// password of spaces passes. With an address set but the password still empty this is
        /// false, as a test checks.
        /// </summary>
        public bool CanConnect => !string.IsNullOrWhiteSpace(ServerAddress) && !string.IsNullOrEmpty(Password);

        public ReactiveCommand<string, Unit> ConnectCommand { get; }

        /// <summary>
        /// Clears the previous outcome first, so a failed retry after a success shows no old server
        /// info and disables Next. The parameter, not ServerAddress, is what gets parsed and
        /// remembered.
        /// </summary>
        private async Task OnConnectCommandExecuted(string address)
        {
            SuccessMessage = "";
            ErrorMessage = "";
            ServerInfo = null;
            SetCanNext(false);

            // A null result stops here with an address-format message, and no request is made.
            var connectionInfo = ConnectionInfo.Parse(address, Password);
            if (connectionInfo == null)
            {
                ErrorMessage = "Неверный адрес сервера. Укажите адрес в виде адрес:порт, например 127.0.0.1:8080.";
                return;
            }

            // The client returns the description and the encoded licence info as a pair,
            // deconstructed straight into ServerInfo and the field.
            try
            {
                (ServerInfo, _licenseInfoEncodedString) = await VideoServerClient.GetLicenseInfoAsync(connectionInfo);
            }
            catch (HttpRequestException e)
            {
                // Transport errors get a connection-failure prefix before their own message.
                ErrorMessage = "Не удалось подключиться к серверу: " + e.Message;
                return;
            }
            catch (Exception e)
            {
                // Other errors show their message as is; a wrong password, for instance, yields
                // exactly the text the tests compare against.
                ErrorMessage = e.Message;
                return;
            }

            // Only now is the connection kept, after the server has answered.
            _connectionInfo = connectionInfo;
            SuccessMessage = "Подключение к серверу установлено.";
            // Duplicates are skipped, so reconnecting to a known address leaves the list
            // unchanged.
            if (!Servers.Contains(address))
                Servers.Add(address);
            SetCanNext(true);
        }

        #endregion

        public override bool CanNext { get; set; }
        public override bool CanPrev { get; set; } = true;

        public FirstStageViewModel(IStage prevStage) : base(prevStage)
        {
            ConnectCommand = ReactiveCommand.CreateFromTask<string>(OnConnectCommandExecuted);
        }

        /// <summary>
        /// CanNext is an auto-property, so its change is raised here for the wizard's Next command.
        /// </summary>
        private void SetCanNext(bool canNext)
        {
            CanNext = canNext;
            this.RaisePropertyChanged(nameof(CanNext));
        }

        public override IStage Next()
        {
            // "Continue" skips the request: the licence was asked for in an earlier session.
            if (IsNewOperation)
                return new NewUpdateStageViewModel(this, ServerInfo, _licenseInfoEncodedString, _connectionInfo, null);

            // The continue stage needs only the connection; the description and the encoded info
            // are not passed on.
            return new ContinueUpdatingStageViewModel(this, _connectionInfo);
        }
    }
}
