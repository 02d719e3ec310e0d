namespace Jalranor.SecretarySystem.Client.Models
{
    /// <summary>
    /// What a screen asks of navigation away from it: to warn first (with this title and message)
    /// or to block it.
    /// </summary>
    public class WarnOnNavigationModel
    {
        public bool WarnOnNavigation { get; set; }

        public bool BlockNavigation { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }
    }
}
