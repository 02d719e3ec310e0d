/*
 * Shared base for download items: a subclass fills SaveTypes and PreviewOnly, and SaveItem turns
 * those save types into an ordered list of procedure arguments. SaveFactory resolves each save
 * type against the same unit of work that was given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Factories.Save;
using RodeoService;

namespace Jalranor.SecretarySystem.Services.Factories
{
    public abstract class DownloadItemBase : IDownloadItem
    {
        protected ISecretarySystemUnitOfWork UnitOfWork { get; set; }

        protected DownloadItemBase(ISecretarySystemUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }
        public List<SaveType> SaveTypes { get; protected set; }

        public bool PreviewOnly { get; protected set; }

        /// <summary>
        /// For example, if two save types resolve to items with Order 2 and one resolves to null,
        /// the result is one entry. SaveTypes must be set before this is called, or Select throws
        /// on null.
        /// </summary>
        public List<ExecProcedureArgs> SaveItem()
        {
            var factory = new SaveFactory();

            // Nulls are dropped before DistinctBy, so a type SaveFactory cannot resolve is
            // skipped. Only one item per Order value survives, and the list is then sorted by
            // Order. Each entry copies this item's PreviewOnly flag.
            return SaveTypes.Select(t => factory.GetSaveItem(UnitOfWork, t))
                      .Where(i => i != null)
                      .ToList()
                      .DistinctBy(i => i.Order)
                      .OrderBy(i => i.Order)
                      .Select(i => new ExecProcedureArgs
                      {
                          OperationDescription = i.Description,
                          ProcedureToExecute = i.Save,
                          PreviewOnly = PreviewOnly
                      })
                  .ToList();
        }
    }
}
