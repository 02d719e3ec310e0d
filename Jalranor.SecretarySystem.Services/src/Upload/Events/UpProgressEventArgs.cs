/*
 * Progress payload for an upload run: step count, current step, a message and the uploader type.
 * It is a plain class, not derived from EventArgs.
 */
namespace Jalranor.SecretarySystem.Services.Upload.Events
{
   public class UpProgressEventArgs

    {
       
        public int StepCount { get; set; }
        public int CurrentStep { get; set; }
        public string Message { get; set; }
        public string UploaderType { get; set; }
    }
}
