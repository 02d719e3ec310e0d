/*
 * Maps one rodeo season. Its key is assigned by the application, not by the database. It holds the
 * season year, start and end dates, a flag for whether it counts in standings, and two pairs of
 * rollover start and end times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    [Serializable]
    public class RodeoSeason
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RodeoSeasonId { get; set; }
        public int SeasonYear { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool InStandings { get; set; }
        /// <summary>
        /// The rollover times are mapped to the datetime2 column type, which holds a wider date
        /// range and finer precision than the older datetime type.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime RodeoRolloverStart { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime RodeoRolloverEnd { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime PointsRolloverStart { get; set; }
        [Column(TypeName = "datetime2")]
        public DateTime PointsRolloverEnd { get; set; }
    }
}
