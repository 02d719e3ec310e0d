/*
 * Describes one program entry and builds its display text from the event selection, go, section
 * and performance, unless a note replaces that text.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class ProgramItem
    {
        /// <summary>
        /// A Note that is non-null and not empty is returned as it is, even if it is only
        /// whitespace. Otherwise, with GoNumber 2, Section 3 and Performance "Evening", the result
        /// is the event selection's description followed by " - Go 2(3) - Evening". A Section of 0
        /// or less drops the bracketed part.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (Note != null && Note != "")
                {
                    return Note;
                }
                else
                {
                    return string.Format("{0} - {1}{2} - {3}",
                        EnumerateUtil.GetDescription(EventSelectionId),
                        GoString,
                        Section > 0 ? "(" + Section.ToString() + ")" : "",
                        Performance);
                }
            }
        }

        public EventSelectionIds EventSelectionId { get; set; }

        public string GoString
        {
            get
            {
                // Only the special final value becomes "Final". Every other number, including 0,
                // prints as "Go n".
                if (GoNumber == (int)SpecialGoValues.Final)
                {
                    return "Final";
                }
                else
                {
                    return string.Format("Go {0}", GoNumber.ToString());
                }
            }
        }

        public int GoNumber { get; set; }

        public int Section { get; set; }
        public string Performance { get; set; }
        public int CompetitionId { get; set; }
        public EventIds EventId { get; set; }
        public string Note { get; set; }
    }
}
