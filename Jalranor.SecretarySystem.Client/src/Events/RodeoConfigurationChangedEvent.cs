namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the rodeo configuration is saved, so the status bar refreshes. It carries no
    /// payload: the handlers read the active rodeo again.
    /// </summary>
    public class RodeoConfigurationChangedEvent
    {
    }
}
