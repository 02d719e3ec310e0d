namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// How a downloader's final processing applies: to the rows of the rodeo being downloaded, or
    /// to rows held once for all rodeos (as stock is).
    /// </summary>
    public enum FinalProcessingTypes
    {
        RodeoInstanceType,
        SingleInstanceType
    }
}
