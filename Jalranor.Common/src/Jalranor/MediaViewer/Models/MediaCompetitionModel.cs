/*
 * Describes one competition and builds a display label from its description, go type, go number,
 * section and bracket.
 */
using System;

namespace Jalranor.MediaViewer.Models
{
    public class MediaCompetitionModel
    {
        public int CompetitionId { get; set; }
        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public int GoNumber { get; set; }

        public int GoType { get; set; }

        public int SectionNumber { get; set; }

        public int BracketId { get; set; }

        /// <summary>
        /// A null Description counts as empty. GoType 1 opens " (Go n", 2 opens " (Semi n" and 3
        /// opens " (Finals". A nonzero section and bracket are then added, and ")" always closes
        /// the label. For example, "Bull" with GoType 1, GoNumber 2, SectionNumber 3 and BracketId
        /// 0 gives "Bull (Go 2, Section 3)". Any other GoType adds no opening part, but the
        /// section, bracket and ")" are still appended.
        /// </summary>
        public string FullDescription
        {
            get
            {
                string description = this.Description ?? string.Empty;
                switch (this.GoType)
                {
                    case 1:
                        description += " (Go " + this.GoNumber;
                        break;
                    case 2:
                        description += " (Semi " + this.GoNumber;
                        break;
                    case 3:
                        description += " (Finals";
                        break;
                }
                if (this.SectionNumber != 0)
                {
                    description += ", Section " + this.SectionNumber;
                }
                if (this.BracketId != 0)
                {
                    description += ", Bracket " + this.BracketId;
                }
                description += ")";
                return description;
            }
        }
    }
}
