namespace Alvovio.Help.Files
{
    /// <summary>Registered for the early start; the Linux collector has no initial data to patch.</summary>
    public class InitialDataPatcher
    {
    }
}
