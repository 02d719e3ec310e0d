using Jalranor.SecretarySystem.Data.Local.Contracts;
using System;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// What every service built on ServiceBase offers: its unit of work and the release of it.
    /// </summary>
    public interface IServiceBase : IDisposable
    {
        ISecretarySystemUnitOfWork UnitOfWork { get; set; }
    }
}
