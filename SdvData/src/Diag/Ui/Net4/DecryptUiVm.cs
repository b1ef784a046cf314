/*
 * Backs the decryption settings window. It shows whether the current database holds decryptable
 * data and what state the key is in, and lets the user turn decryption off, pick the public or
 * internal key source, retry the fetch or open a download page. Each option command sets
 * EncryptedData.IsDisabled and, for a source, replaces the static source in DecryptKeys. ClearKey
 * then drops the stored key and rebuilds through SetDisplayList. The check flags and
 * IsConnectEnabled are derived there from the disabled flag, the database and the current source
 * type, not set by the commands themselves.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.Windows.Input;
using Alvovio.Help.Globals;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework.Language;
using System.Diagnostics;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class DecryptUiVm : WindowViewModel<DecryptUi>
    {
        #region properties

        private bool _isConnectEnabled;
        private bool _isDecryptionServiceVisible;
        private bool _isPublicChecked;
        private bool _isInternalChecked;
        private bool _isDisabledChecked;

        public bool IsConnectEnabled
        {
            get { return this._isConnectEnabled; }
            set
            {
                this._isConnectEnabled = value;
                this.OnPropertyChanged("IsConnectEnabled");
            }
        }

        public bool IsDecryptionServiceVisible
        {
            get { return _isDecryptionServiceVisible; }
            set
            {
                this._isDecryptionServiceVisible = value;
                this.OnPropertyChanged("IsDecryptionServiceVisible");
            }
        }

        public bool IsPublicChecked
        {
            get { return _isPublicChecked; }
            set
            {
                _isPublicChecked = value;
                OnPropertyChanged("IsPublicChecked");
            }
        }

        public bool IsInternalChecked
        {
            get { return _isInternalChecked; }
            set
            {
                _isInternalChecked = value;
                OnPropertyChanged("IsInternalChecked");
            }
        }

        public bool IsDisabledChecked
        {
            get { return _isDisabledChecked; }
            set
            {
                _isDisabledChecked = value;
                OnPropertyChanged("IsDisabledChecked");
            }
        }

        [Localize]
        public ObservableCollection<AboutData> DisplayList { get; } = new ObservableCollection<AboutData>();

        public LtString WindowTitleStr { get; } = "DecryptUiTitle_LT";

        /// <summary>
        /// Re-evaluated on each read from AppUi3's network check, the same test
        /// DecryptSource.Create uses to choose the internal source.
        /// </summary>
        public bool IsInternalAvailable
        {
            get { return AppUi3.Current.IsOnAlvovioNetwork(); }
        }

        #endregion

        public DecryptUiVm()
        {
            SetDisplayList();
        }

        /// <summary>
        /// Each read returns a new RelayCommand. ClearKey redraws the window, and with decryption
        /// disabled the disabled option comes back checked.
        /// </summary>
        public ICommand DisableCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    EncryptedData.IsDisabled = true;
                    ClearKey();
                });
            }
        }

        public ICommand PublicCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    EncryptedData.IsDisabled = false;
                    // Replacing the cached source makes later fetches, and the option
                    // SetDisplayList checks, follow the external source.
                    DecryptKeys.SetDecryptSource(new ExternalDecryptSource());
                    ClearKey();
                });
            }
        }

        public ICommand InternalCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    EncryptedData.IsDisabled = false;
                    // Same as PublicCmd, but the internal source becomes the cached one.
                    DecryptKeys.SetDecryptSource(new InternalDecryptSource());
                    ClearKey();
                });
            }
        }

        /// <summary>
        /// Forces a fresh fetch: with HasTriedConnection cleared, reading IsDecryptionKeyValid
        /// inside the message box call runs Decrypt again. A placeholder row is shown first, and
        /// the display is rebuilt after the message box call returns, so the status row shows the
        /// outcome.
        /// </summary>
        public ICommand ConnectCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    EncryptedData.IsDisabled = false;
                    UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection = false;

                    DisplayList.Clear();
                    DisplayList.Add(new AboutData("TryDecryptionConnection_LT", String.Empty));
                    OnPropertyChanged("DisplayList");
                    UpdateIsoText();

                    SdMessageBox.Show(LtString.GetText(DecryptKeys.IsDecryptionKeyValid ? 
                        "ConnectedDecryptionService_LT" : "UnableToConnectDecryptionService_LT"),
                        "Alvovio Diagnostic Tool Viewer",
                        System.Windows.MessageBoxButton.OK);

                    SetDisplayList();
                });
            }
        }

        public ICommand DownloadCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Hands a fixed web address to Process.Start, which opens it with the shell's
                    // default handler.
                    Process.Start("https://support.example/articles/download-diagnostic-tool.html");
                });
            }
        }

        /// <summary>
        /// Rebuilds rows and flags from scratch, so the three options are cleared first and at most
        /// one is checked again. With no database only a notice is shown and the service options
        /// are hidden. Otherwise the encrypted-data row is added. If decryption is disabled, that
        /// option is checked and the status is shown. If the data is decryptable, the current
        /// source's option is checked and Connect is enabled. If it is not decryptable, no option
        /// is checked, Connect stays off and no status row appears.
        /// </summary>
        private void SetDisplayList()
        {
            DisplayList.Clear();
            IsPublicChecked = false;
            IsInternalChecked = false;
            IsDisabledChecked = false;

            // A null Current or Sdb makes the expression null, and null != false is true, so those
            // cases count as no database just as an empty path does.
            if (Help.Globals.UserSdb.Current?.Sdb?.Path.IsNullOrEmpty() != false)
            {
                DisplayList.Add(new AboutData("NoDatabaseFile_LT", ""));
                IsConnectEnabled = false;
                IsDecryptionServiceVisible = false;
                return;
            }

            IsDecryptionServiceVisible = true;

            using (Db db = Help.Globals.UserSdb.Current.OpenDb())
            {
                bool isDecryptable;
                DisplayList.Add(CreateDbHasEncryptedData(db, out isDecryptable));

                if (EncryptedData.IsDisabled)
                {
                    IsDisabledChecked = true;
                    IsConnectEnabled = false;
                    DisplayList.Add(CreateStatus());
                }
                else if (isDecryptable)
                {
                    // Reading the source creates one through DecryptSource.Create when none has
                    // been set yet.
                    if (DecryptKeys.GetDecryptSource().UrlType == DecryptSource.SourceType.External)
                    {
                        IsPublicChecked = true;
                    }
                    else
                    {
                        IsInternalChecked = true;
                    }

                    IsConnectEnabled = true;
                    DisplayList.Add(CreateStatus());
                }
                else
                {
                    IsConnectEnabled = false;
                }
            }

            OnPropertyChanged("DisplayList");
            UpdateIsoText();
        }

        private AboutData CreateDbHasEncryptedData(Db db, out bool isDecryptable)
        {
            isDecryptable = Help.Globals.UserSdb.Current.Sdb.UserSdbKey.IsDecryptable(db);
            return new AboutData("DatabaseHasEncryptedData_LT", isDecryptable ? "Yes_LT" : "No_LT");
        }

        /// <summary>
        /// Checks run in priority order: disabled, then never tried, then a valid key, else a
        /// connection issue. After ClearKey the status reads as not tried until a fetch runs.
        /// </summary>
        private AboutData CreateStatus()
        {
            string status = null;
            if (EncryptedData.IsDisabled)
            {
                status = "DecryptionDisabled_LT";
            }
            else if (!UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection)
            {
                status = "DecryptionConnectionNotTried_LT";
            }
            else if (UserSdb.Current.Sdb.UserSdbKey.IsValid)
            {
                status = "KeyDecrypted_LT";
            }
            else
            {
                status = "DecryptionConnectionIssue_LT";
            }
            return new AboutData("DecryptionStatus_LT", status);
        }

        /// <summary>
        /// Clearing HasTriedConnection along with the key and IV makes the next
        /// IsDecryptionKeyValid read fetch again, from whichever source is now cached.
        /// </summary>
        private void ClearKey()
        {
            UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection = false;
            UserSdb.Current.Sdb.UserSdbKey.Key = null;
            UserSdb.Current.Sdb.UserSdbKey.IV = null;
            SetDisplayList();
        }
    }
}
