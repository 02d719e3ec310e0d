namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Upload Type 
    /// </summary>
    public enum UploadType
    {
        /// <summary>
        /// Upload
        /// </summary>
        Upload = 0,
        
        /// <summary>
        /// Archive
        /// </summary>
        Archive = 1,

        /// <summary>
        /// Validate.
        /// </summary>
        Validate = 2
    }
}
