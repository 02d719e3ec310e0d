using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Download.Events
{
    /// <summary>
    /// This is the EventArgs class that gets passed back from a progress event on a downloader class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProgressEventArgs
    {
        /// <summary>
        /// Which step of the ongoing process this event is for.
        /// </summary>
        public decimal CurrentStep { get; set; }

        /// <summary>
        /// Derived from CurrentStep and contents of Sections
        /// </summary>
        public int CurrentSection
        {
            // Returns the 1-based index of the section holding CurrentStep; with sections of 3 and
            // 5 steps, step 3 falls in section 2. Past the last step it returns 0.
            get
            {
                var completedSteps = 0m;

                for (var i = 1; i <= Sections.Count; i++)
                {
                    var section = Sections[i - 1];
                    completedSteps += section.StepCount;

                    // Strict comparison, so a step equal to a running total starts the next
                    // section.
                    if (CurrentStep < completedSteps)
                    {
                        return i;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Read-only count of sections
        /// </summary>
        public int TotalSections { get { return Sections.Count; } }

        /// <summary>
        /// An English message to display on the screen regarding this progress event.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Descriptive information about this progress event.
        /// </summary>
        public decimal TotalPercentComplete
        {
            get
            {
                // Guards against dividing by zero steps; the result is a fraction from 0 to 1, not
                // a percentage.
                if (TotalSteps <= 0 || CurrentStep <= 0) return 0;

                return decimal.Divide(CurrentStep, TotalSteps);
            }
        }

        /// <summary>
        /// Descriptive information about this progress event.
        /// </summary>
        public decimal CurrentSectionPercentComplete
        {
            get
            {
                if (TotalSteps <= 0 || CurrentStep <= 0) return 0;

                // When CurrentSection is 0 (finished or out of range), the last section is complete.
                var currentSection = CurrentSection;
                if (currentSection == 0) return 1;

                var priorSections = Sections.Take(currentSection - 1).Sum(s => s.StepCount);

                // Divides the steps done within the current section by that section's size.
                return decimal.Divide(CurrentStep - priorSections, Sections[currentSection - 1].StepCount);
            }
        }

        /// <summary>
        /// The sections of the ongoing process.
        /// </summary>
        public List<ProgressItem> Sections { get; set; }

        /// <summary>
        /// Read-only total step count.
        /// </summary>
        public decimal TotalSteps { get { return Sections.Sum(s => s.StepCount); } }
    }

    /// <summary>
    /// An item in the progress event.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProgressItem
    {
        public decimal StepCount { get; set; }
    }
}
