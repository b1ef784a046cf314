using System.Configuration;

namespace Alvovio.Diag.Ui
{
    /// <summary>The user interface of the program and the user's settings.</summary>
    public abstract class AppUi
    {
        public static AppUi Current { get; set; }

        public ApplicationSettingsBase Settings { get; protected set; }
    }
}
