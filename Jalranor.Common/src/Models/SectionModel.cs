using System.Collections.Generic;

namespace Jalranor.Common.Models
{
    /// <summary>
    /// A section to be displayed in the arena, for a particular event
    /// </summary>
    public class SectionModel
    {
        /// <summary>
        /// Entries start as an empty list so callers can add without a null check; EventEntryIds
        /// has no default and stays null.
        /// </summary>
        public SectionModel()
        {
            EventEntries = new List<EventEntryModel>();
        }

        /// <summary>
        /// SectionDisplay is the label shown, SectionNumber the ordering number.
        /// </summary>
        public string SectionDisplay { get; set; }

        public int SectionNumber { get; set; }


        /// <summary>
        /// List of EventEntryModels in this section.
        /// </summary>
        public List<EventEntryModel> EventEntries { get; set; }

        /// <summary>
        /// List of EventEntry IDs listed within this section. Not used in the UI application, but may be useful for other applications.
        /// </summary>
        public List<int> EventEntryIds { get; set; }

        /// <summary>
        /// false=not completed; true=completed
        /// </summary>
        public bool Type { get; set; }
    }
}
