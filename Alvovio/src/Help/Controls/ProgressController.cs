namespace Alvovio.Help.Controls
{
    public enum ProgressModeType { DETERMINATE, INDEFINITE }

    /// <summary>The progress of a long step: its mode, message and count done of the maximum.</summary>
    public class ProgressController
    {
        public ProgressModeType Mode { get; private set; }
        public string Message { get; private set; }
        public int Value { get; private set; }
        public int Maximum { get; private set; }

        public void Reset(ProgressModeType mode, string message, int value, int maximum)
        {
            Mode = mode;
            Message = message;
            Value = value;
            Maximum = maximum;
        }

        public void Increment()
        {
            Value++;
        }

        /// <summary>Counts one more; with showMessage the message becomes the one shown.</summary>
        public void Increment(string message, bool showMessage)
        {
            Value++;
            if (showMessage) Message = message;
        }
    }
}
