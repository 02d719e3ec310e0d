/*
 * Plain data holder describing progress through a multi-step operation: total and current step,
 * progress within that step, its description, and messages.
 */
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services
{
    public class ProgressSummary
    {
        public int TotalSteps { get; set; }
        public int CurrentStep { get; set; }
        public decimal CurrentStepProgress { get; set; }
        public string CurrentStepDescription { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<string> MessageHistory { get; set; }
    }
}
