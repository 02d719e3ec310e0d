/*
 * Declares a single asynchronous query that returns all CardLevel entities as a list.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ICardLevelService
    {
        Task<List<CardLevel>> Get();
    }
}
