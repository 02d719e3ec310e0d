/*
 * Chooses which download item to build from a DownloadType, passing the caller's unit of work into
 * each one. Every type shown gets false as its second constructor argument. Contestants also gets
 * a third argument of true, and Teams a third of false. A type with no case gets null back, so
 * callers must check the result before calling SaveItem on it.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Factories.Download;

namespace Jalranor.SecretarySystem.Services.Factories
{
    public class DownloadFactory
    {
        public IDownloadItem GetDownloadItem(ISecretarySystemUnitOfWork unitOfWork, DownloadType type)
        {
            switch (type)
            {
                case DownloadType.FullRodeoDownload:
                    return new FullDownloadItem(unitOfWork, false);
                case DownloadType.RodeoConfigAndFee:
                    return new RodeoConfigurationAndFlowItem(unitOfWork, false);
                case DownloadType.FeeConfig:
                    return new FeeConfigurationItem(unitOfWork, false);
                case DownloadType.Stock:
                    return new StockItem(unitOfWork, false);
                case DownloadType.Contestants:
                    return new ContestantsItem(unitOfWork, false, true);
                case DownloadType.ContractPersonnel:
                    return new ContractPersonnelItem(unitOfWork, false);
                case DownloadType.Teams:
                    return new TeamsItem(unitOfWork, false, false);
                case DownloadType.ActiveMemberList:
                    return new ActiveMemberListItem(unitOfWork, false);
                // Any DownloadType without a case above, including values added to the enum later,
                // falls through to here.
                default:
                    return null;
            }
        }
    }
}
