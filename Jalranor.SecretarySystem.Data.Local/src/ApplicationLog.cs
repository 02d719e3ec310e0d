namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents the logs the application generates for debugging and logging reasons.
    /// </summary>
    public class ApplicationLog
    {
        /// <summary>
        /// Gets or sets the Application Log Id.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ApplicationLogId { get; set; }

        /// <summary>
        /// Gets or sets the rodeo id.
        /// </summary>
        public int? RodeoId { get; set; }

        /// <summary>
        /// Gets or sets the rodeo.
        /// </summary>
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets the user name that was logged in when the record was created.
        /// </summary>
        [StringLength(255)]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the log level of the logged item (if you use log4net semantics).
        /// </summary>
        public int LogLevel { get; set; }

        /// <summary>
        /// Gets or sets the date timestamp when the record was created.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the Title of the log record.
        /// </summary>
        [StringLength(255)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the Message contained in the log record.
        /// </summary>
        [StringLength(255)]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the StackTrace if a specific stack trace was logged to the message.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the exception details if logged.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Gets or sets the task type hashed value.
        /// </summary>
        public int? TaskType { get; set; }

        /// <summary>
        /// Gets or sets the ApplicationLogDetail details.
        /// </summary>
        public virtual ApplicationLogDetail ApplicationLogDetail { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationLog"/> class.
        /// </summary>
        public ApplicationLog()
        {
            // Stamped once at construction with the local offset; a log read back from the
            // database is materialized first and then has this value overwritten by the stored
            // one.
            this.Timestamp = DateTimeOffset.Now;
        }
    }
}
