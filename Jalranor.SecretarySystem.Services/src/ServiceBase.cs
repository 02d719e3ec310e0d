using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.ComponentModel;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Base class for Services
    /// </summary>
    public abstract class ServiceBase : IServiceBase
    {
        #region UnitOfWork        

        /// <summary>
        /// Get the runtime UnitOfWork object from IoC container if not exist otherwise return back
        /// </summary>
        public ISecretarySystemUnitOfWork UnitOfWork
        {
            get
            {
                // Without an assigned unit, a get resolves one from the container and keeps it while
                // it holds unsaved changes or no unit of work has saved since, so an operation's reads,
                // changes and Save share one unit; once another save may have changed the rows, a
                // clean unit is replaced, so reads see what was saved.
                if (_unitOfWork == null || (_resolved && _saveCount != SecretarySystemUnitOfWork.SaveCount
                    && !_unitOfWork.ChangeTracker.HasChanges()))
                {
                    _unitOfWork = IoC.Get<ISecretarySystemUnitOfWork>();
                    _resolved = true;
                    _saveCount = SecretarySystemUnitOfWork.SaveCount;
                }
                return _unitOfWork;
            }
            set
            {
                _unitOfWork = value;
                _resolved = false;
            }
        }
                
        ISecretarySystemUnitOfWork _unitOfWork;
        bool _resolved;
        int _saveCount;
        #endregion        

        #region Logging

        /// <summary>
        /// The application logger, for the services that log through the base class.
        /// </summary>
        protected LoggerService Logger => LoggerService.Instance;

        /// <summary>
        /// The application logger under the shorter name some services use.
        /// </summary>
        protected LoggerService Log => LoggerService.Instance;

        #endregion

        /// <summary>
        /// Get descripton of enum value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetEnumValueDefault(Enum value)
        {
            // Falls back to the enum name when no DefaultValue attribute is present. A
            // DefaultValue of null yields null.
            DefaultValueAttribute[] attributes = (DefaultValueAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DefaultValueAttribute),false);
            return attributes.Length == 0 ? value.ToString() : attributes[0].Value?.ToString();
        }

        /// <summary>
        /// Get description of enum attribute
        /// </summary>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public string GetEnumDescription(Enum enumObj)
        {
            // Takes the first DescriptionAttribute, falling back to the enum name when none is
            // present.
            object[] attrib = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attrib.Length == 0)
            {
                return enumObj.ToString();
            }
            return (attrib[0] as DescriptionAttribute).Description;
        }

        protected void HandleException(Exception ex)
        {
            // Only the innermost exception is logged, so messages from the outer wrappers are
            // dropped.
            LoggerService.Instance.Error(ex.GetInnermostException(), null);
        }

        #region IDisposable
        /// <summary>
        /// Dispose of the unitOfWork object
        /// </summary>
        public void Dispose()
        {
            // Disposes only a unit set through the property, never one resolved on demand.
            _unitOfWork?.Dispose();
        }
        #endregion
    }
}
