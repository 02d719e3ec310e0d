/*
 * Turns a wide family of level-specific logging overloads into ApplicationLogItem objects and
 * passes each one to the single abstract Log(ApplicationLogItem) that subclasses implement. Most
 * Audit, Debug, Info and Warn overloads ask IsLogLevelEnabled first. The Error and Fatal
 * overloads, and the Info, Warn and Error overloads that build items themselves, skip that check.
 * The shared Log helpers map a rodeo id of 0 to null, while the item-building overloads that take
 * an int rodeo id store it as given. Every item built here copies UserName at the moment of the
 * call.
 */
namespace Jalranor.Common.Logging
{
    #region

    using System;
    using Jalranor.Common.Logging.Contracts;
    using Jalranor.Common.Logging.Models;

    #endregion

    public abstract class LoggerBase : ILogger
    {
        /// <summary>
        /// Read each time an item is built rather than stored per item, so changing it only affects
        /// items logged afterwards.
        /// </summary>
        public string UserName { get; set; }

        #region LogLevel.Audit

        /// <summary>
        /// Goes through the view/control Log overload, so the item's Title repeats the message and
        /// view, control and changedText land in Detail.
        /// </summary>
        public void Audit(LogTaskType taskType, string message, string view, string control, object item, string changedText)
        {
            if (IsLogLevelEnabled(LogLevel.Audit))
            {
                Log(LogLevel.Audit, taskType, message, view, control, item, changedText);
            }
        }

        /// <summary>
        /// Fills view, control and changedText with empty strings and uses LogTaskType.Unknown, so
        /// audit entries keep the same Detail shape as the detailed overload. A rodeoId of 0
        /// becomes null, as in Audit("x", rodeoId: 0).
        /// </summary>
        public void Audit(string message, object item = null, int? rodeoId = null)
        {
            if (IsLogLevelEnabled(LogLevel.Audit))
            {
                Log(LogLevel.Audit, LogTaskType.Unknown, message, "", "", item, "", rodeoId);
            }
        }

        #endregion

        #region LogLevel.Debug

        /// <summary>
        /// Because obj is typed object, this binds to the Log(level, message, object, int?)
        /// overload. A Detail is therefore created even when obj is null.
        /// </summary>
        public void Debug(string message, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                Log(LogLevel.Debug, message, obj);
            }
        }

        /// <summary>
        /// Builds the item directly, so RodeoId, Exception, StackTrace and Title are left unset and
        /// no 0-to-null mapping applies.
        /// </summary>
        public virtual void Debug(LogTaskType taskType, string message, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                ApplicationLogItem item = new ApplicationLogItem
                {
                    TaskType = taskType,
                    Message = message,
                    LogLevel = LogLevel.Debug,
                    UserName = UserName,
                    Detail = new ApplicationLogDetail { Item = obj }
                };
                Log(item);
            }
        }

        public void Debug(LogTaskType taskType, string message, string view, string control, object item, string changedText)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                Log(LogLevel.Debug, taskType, message, view, control, item, changedText);
            }
        }

        /// <summary>
        /// Routed through the shared Log helper, so Debug("x", 0) stores a null RodeoId while
        /// Debug("x", 5) stores 5. The task-typed overload below keeps the 0.
        /// </summary>
        public void Debug(string message, int rodeoId, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                Log(LogLevel.Debug, message, obj, rodeoId);
            }
        }

        /// <summary>
        /// A rodeoId of 0 is kept here, because this path never applies the 0 to null mapping.
        /// </summary>
        public virtual void Debug(LogTaskType taskType, string message, int rodeoId, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                ApplicationLogItem item = new ApplicationLogItem
                {
                    TaskType = taskType,
                    Message = message,
                    LogLevel = LogLevel.Debug,
                    RodeoId = rodeoId,
                    UserName = UserName,
                    Detail = new ApplicationLogDetail { Item = obj }
                };
                Log(item);
            }
        }

        /// <summary>
        /// The int rodeoId is widened to int? and mapped there: 0 is stored as null and any other
        /// value as given.
        /// </summary>
        public void Debug(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId)
        {
            if (IsLogLevelEnabled(LogLevel.Debug))
            {
                Log(LogLevel.Debug, taskType, message, view, control, item, changedText, rodeoId);
            }
        }

        #endregion

        #region LogLevel.Info

        public void Info(string message, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
            {
                Log(LogLevel.Info, message, obj);
            }
        }

        /// <summary>
        /// Unlike the matching Debug overload, this builds and sends the item with no
        /// IsLogLevelEnabled check. An override that disables Info does not suppress it.
        /// </summary>
        public virtual void Info(LogTaskType taskType, string message, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Info,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Info(LogTaskType taskType, string message, string view, string control, object item, string changedText)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
            {
                Log(LogLevel.Info, taskType, message, view, control, item, changedText);
            }
        }

        public void Info(string message, int rodeoId, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
            {
                Log(LogLevel.Info, message, obj, rodeoId);
            }
        }

        /// <summary>
        /// No level check here either. RodeoId is stored exactly as passed, so 0 stays 0 rather
        /// than becoming null.
        /// </summary>
        public virtual void Info(LogTaskType taskType, string message, int rodeoId, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Info,
                RodeoId = rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Info(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId)
        {
            if (IsLogLevelEnabled(LogLevel.Info))
            {
                Log(LogLevel.Info, taskType, message, view, control, item, changedText, rodeoId);
            }
        }

        #endregion

        #region LogLevel.Warning

        public void Warn(string message, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, message, obj);
            }
        }

        /// <summary>
        /// Reaches the exception Log overload, which copies the exception's StackTrace and Source
        /// into the item when the exception is not null.
        /// </summary>
        public void Warn(Exception exc, string message, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, exc, message, obj);
            }
        }

        /// <summary>
        /// Skips the level check.
        /// </summary>
        public virtual void Warn(LogTaskType taskType, string message, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Warn,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Warn(LogTaskType taskType, string message, string view, string control, object item, string changedText)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, taskType, message, view, control, item, changedText);
            }
        }

        public void Warn(string message, int rodeoId, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, message, obj, rodeoId);
            }
        }

        /// <summary>
        /// Same route as the exception overload above. A rodeoId of 0 is stored as null there.
        /// </summary>
        public void Warn(Exception exc, string message, int rodeoId, object obj = null)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, exc, message, obj, rodeoId);
            }
        }

        /// <summary>
        /// Skips the level check. RodeoId is stored unchanged, 0 included.
        /// </summary>
        public virtual void Warn(LogTaskType taskType, string message, int rodeoId, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Warn,
                RodeoId = rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Warn(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId)
        {
            if (IsLogLevelEnabled(LogLevel.Warn))
            {
                Log(LogLevel.Warn, taskType, message, view, control, item, changedText, rodeoId);
            }
        }

        #endregion

        #region LogLevel.Error

        /// <summary>
        /// The Error overloads call Log straight away. Each one reaches the abstract writer
        /// whatever IsLogLevelEnabled would return.
        /// </summary>
        public void Error(string message, object obj = null)
        {
            Log(LogLevel.Error, message, obj);
        }

        /// <summary>
        /// With obj typed object, this binds to the private exception helper. The message becomes
        /// exception.Message, or "Unknown exception" when exception is null.
        /// </summary>
        public void Error(Exception exception, object obj = null)
        {
            Log(LogLevel.Error, exception, obj);
        }

        /// <summary>
        /// The string message makes this bind to the public exception overload rather than the
        /// private helper.
        /// </summary>
        public void Error(Exception exception,  string message, object obj = null)
        {
           Log(LogLevel.Error, exception, message, obj);
        }
        public virtual void Error(LogTaskType taskType, string message, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Error,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        /// <summary>
        /// Sets Exception but neither StackTrace nor Title. The level/exception Log overload fills
        /// both from the exception, so items from the two paths differ.
        /// </summary>
        public virtual void Error(LogTaskType taskType, Exception ex, string message, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Error,
                Exception = ex,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Error(LogTaskType taskType, string message, string view, string control, object item, string changedText)
        {
            Log(LogLevel.Error, taskType, message, view, control, item, changedText);
        }

        public void Error(string message, int rodeoId, object obj = null)
        {
            Log(LogLevel.Error, message, obj, rodeoId);
        }

        /// <summary>
        /// Uses the private helper, so the message is taken from the exception and a rodeoId of 0
        /// becomes null.
        /// </summary>
        public void Error(Exception exception, int rodeoId, object obj = null)
        {
            Log(LogLevel.Error, exception, obj, rodeoId);
        }

        public void Error(Exception exception,  string message, int rodeoId, object obj = null)
        {
            Log(LogLevel.Error, exception, message, obj, rodeoId);
        }

        /// <summary>
        /// RodeoId is stored as given, 0 included, because this builds the item itself instead of
        /// using the mapping helpers.
        /// </summary>
        public virtual void Error(LogTaskType taskType, string message, int rodeoId, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Error,
                RodeoId = rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public virtual void Error(LogTaskType taskType, Exception ex, string message, int rodeoId, object obj = null)
        {
            ApplicationLogItem item = new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                LogLevel = LogLevel.Error,
                Exception = ex,
                RodeoId = rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail { Item = obj }
            };
            Log(item);
        }

        public void Error(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId)
        {
            Log(LogLevel.Error, taskType, message, view, control, item, changedText, rodeoId);
        }

        #endregion

        /// <summary>
        /// Shares the private exception helper with Error. The message comes from the exception,
        /// and no level check is made.
        /// </summary>
        public void Fatal(Exception exception, object obj = null)
        {
            Log(LogLevel.Fatal, exception, obj);
        }

        /// <summary>
        /// Mapping examples: 0 gives null, 12 gives 12, and null stays null. Detail is not assigned
        /// here, unlike the object-taking overload.
        /// </summary>
        public virtual void Log(LogLevel level, string message, int? rodeoId = null)
        {
            Log(new ApplicationLogItem
            {
                LogLevel = level,
                Message = message,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName,
            });
        }

        public virtual void Log(LogLevel level, string message, object obj, int? rodeoId = null)
        {
            Log(new ApplicationLogItem
            {
                LogLevel = level,
                Message = message,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail
                {
                    Item = obj

                }
            });
        }

        /// <summary>
        /// Picks the message before delegating. A null exception gets the fixed text "Unknown
        /// exception", so the public overload never receives a null message from this path.
        /// </summary>
        private void Log(LogLevel level, Exception exception, object obj, int? rodeoId = null)
        {
            if (exception == null)
            {
                Log(level, exception, "Unknown exception", obj, rodeoId);
            }
            else
            {
                Log(level, exception, exception.Message, obj, rodeoId);
            }
        }

        /// <summary>
        /// Logs an exception at the given level for this logger instance.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="exception">The exception being logged.</param>
        /// <param name="message">The message being logged.</param>
        /// <param name="obj">An object to aid in logging the exception.</param>
        /// <param name="rodeoId"></param>
        public virtual void Log(LogLevel level, Exception exception, string message, object obj = null, int? rodeoId = null)
        {
            var item = new ApplicationLogItem()
            {
                LogLevel = level,
                Message = message,
                Exception = exception,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName
            };

            // Guards the property reads, since a null exception arrives here from the private
            // helper and from Warn or Error calls with a null exception. Without the check,
            // reading StackTrace would throw.
            if (exception != null)
            {
                item.StackTrace = exception.StackTrace;
                item.Title = exception.Source;
            }
            // Detail is always attached, even when obj is null, so writers can rely on it being
            // present for items from this path.
            item.Detail = new ApplicationLogDetail
            {
                Item = obj
            };

            
            Log(item);
        }

        /// <summary>
        /// Does not set LogLevel, so the item keeps whatever default ApplicationLogItem gives that
        /// property.
        /// </summary>
        public virtual void Log(LogTaskType taskType, string message, int? rodeoId = null)
        {
            Log(new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName
            });
        }

        public virtual void Log(LogTaskType taskType, string message, object obj, int? rodeoId = null)
        {
            Log(new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail
                {
                    Item = obj

                }
            });
        }

        /// <summary>
        /// Title is taken from exception.Source, but StackTrace is not copied and LogLevel is not
        /// set, unlike the level-based exception overload.
        /// </summary>
        public virtual void Log(LogTaskType taskType, Exception exception, string message, object obj, int? rodeoId = null)
        {
            Log(new ApplicationLogItem
            {
                TaskType = taskType,
                Message = message,
                Exception = exception,
                Title = exception.Source,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                UserName = UserName,
                Detail = new ApplicationLogDetail
                {
                    Item = obj

                }
            });
        }

        /// <summary>
        /// Logs a message with view and control details at the given level for this logger instance.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="taskType"></param>
        /// <param name="message">The message being logged.</param>
        /// <param name="view"></param>
        /// <param name="control"></param>
        /// <param name="obj"></param>
        /// <param name="changedText"></param>
        /// <param name="rodeoId"></param>
        public virtual void Log(LogLevel level, LogTaskType taskType, string message, string view, string control, object obj, string changedText = null, int? rodeoId = null)
        {
            var item = new ApplicationLogItem()
            {
                UserName = UserName,
                LogLevel = level,
                TaskType = taskType,
                Message = message,
                Title = message,
                RodeoId = rodeoId == 0 ? null : rodeoId,
                Detail = new ApplicationLogDetail
                {
                    Control = control,
                    View = view,
                    Item = obj,
                    ModifiedText = changedText
                }
            };

            Log(item);
        }

        /// <summary>
        /// The default lets every level through. Overriding it only affects overloads that call it,
        /// and the Error, Fatal and most item-building overloads never do.
        /// </summary>
        protected virtual bool IsLogLevelEnabled(LogLevel level) => true;

        /// <summary>
        /// This is the single and only method that interesting subclasses need to implement
        /// </summary>
        /// <param name="item">The log item to write.</param>
        public abstract void Log(ApplicationLogItem item);
    }
}
