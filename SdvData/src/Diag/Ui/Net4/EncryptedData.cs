/*
 * Tracks whether data from the current user database is encrypted and whether the decryption
 * service could unlock it. SetDecryptable resolves the state once per instance, using the global
 * IsDisabled switch and the user database key. Text, brush and flag properties derive from that
 * state for display. Setting State refreshes the bound derived values.
 */
using Alvovio.Diag.Framework;
using System.Linq;
using System.Windows.Media;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    public class EncryptedData : NotifyPropertyChanged
    {
        /// <summary>
        /// Global switch; when set, every unresolved instance becomes IsDisabled without opening
        /// the database.
        /// </summary>
        public static bool IsDisabled = false;

        /// <summary>
        /// Defaults to Unknown (0), the only state in which SetDecryptable does any work.
        /// </summary>
        private StateType _state;
        /// <summary>
        /// The setter raises change notices for the derived properties, not for State itself.
        /// </summary>
        public StateType State
        {
            get { return _state; }
            set
            {
                _state = value;
                // These notices fire on every set, even when the value does not change, because
                // there is no equality check.
                OnPropertyChanged(nameof(IsEncrypted));
                OnPropertyChanged(nameof(IsEncryptedText));
                OnPropertyChanged(nameof(IsEncryptedTextBrush));
            }
        }

        /// <summary>
        /// True for every state except Unknown and NotEncrypted.
        /// </summary>
        public bool IsEncrypted => State == StateType.IsDisabled || State == StateType.IsAccessible || State == StateType.IsNotAccessible;

        public string IsEncryptedText => GetStateStr(State);

        /// <summary>
        /// Static, so a caller can get the message for any state without an instance; NotEncrypted
        /// and Unknown both fall through to "Unknown State".
        /// </summary>
        public static string GetStateStr(StateType state)
        {
            switch (state)
            {
                case StateType.IsNotAccessible:
                    return "Unable to access the DalreLin Decryption Service.  See the menu option: Help -> DalreLin Decryption Service..";
                case StateType.IsAccessible:
                    return "This information was decrypted by the DalreLin Decryption Service";
                case StateType.IsDisabled:
                    return "The DalreLin Decryption Service was disabled from Help -> DalreLin Decryption Service.";
            }
            return "Unknown State";
        }

        public Brush IsEncryptedTextBrush
        {
            get
            {
                // Follows the same cases as GetStateStr, so NotEncrypted and Unknown are both
                // drawn in black.
                switch (State)
                {
                    case StateType.IsNotAccessible:
                        return Brushes.DarkRed;
                    case StateType.IsAccessible:
                        return Brushes.DarkGreen;
                    case StateType.IsDisabled:
                        return Brushes.DarkOrange;
                }
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Disabled counts as decryptable, unlike IsNotAccessible.
        /// </summary>
        public bool IsDecryptable
        {
            get
            {
                switch (State)
                {
                    case StateType.IsAccessible:
                    case StateType.IsDisabled:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs only once per instance: any state other than Unknown returns at once.
        /// </summary>
        internal void SetDecryptable(DecryptSource decryptSource)
        {
            if (State != StateType.Unknown)
                return;

            // This is checked before the database is opened, so a disabled service costs no
            // database access.
            if (IsDisabled)
            {
                State = StateType.IsDisabled;
                return;
            }

            // The using block disposes the database on every early return below as well as at the
            // end.
            using (var db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
            {
                // When the key reports nothing to decrypt, the data is treated as plain and no
                // connection is tried.
                if (!Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey.IsDecryptable(db))
                {
                    State = StateType.NotEncrypted;
                    return;
                }

                // A key that is already valid skips the connection attempt.
                if (Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey.IsValid)
                {
                    State = StateType.IsAccessible;
                    return;
                }

                // A connection is tried at most once; after a failed try the state goes straight
                // to IsNotAccessible.
                if (!Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection)
                {
                    var decryptKeys = new DecryptKeys(Alvovio.Help.Globals.UserSdb.Current);
                    decryptKeys.Decrypt(false, decryptSource);
                }
                // Validity is read again after the possible attempt, so a failed attempt, or an
                // earlier failed try, ends in IsNotAccessible.
                State = Alvovio.Help.Globals.UserSdb.Current.Sdb.UserSdbKey.IsValid ? StateType.IsAccessible : StateType.IsNotAccessible;
            }
        }
        /// <summary>
        /// Unknown must stay 0, because it is the field's default and marks an instance as
        /// unresolved.
        /// </summary>
        public enum StateType
        {
            Unknown = 0,
            NotEncrypted = 1,
            IsAccessible = 2,
            IsNotAccessible = 3,
            IsDisabled = 4,
        }
    }
}
