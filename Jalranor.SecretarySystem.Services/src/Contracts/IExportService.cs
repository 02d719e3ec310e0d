/*
 * Declares standings export for a rodeo's events to a path, either as an awaited Task or through
 * the synchronous, void QueueExportStandings call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Contracts
{
  public interface IExportService
  {
    Task ExportStandings(string exportPath, int rodeoId, List<EventIds> eventIds);

    void QueueExportStandings(string exportPath, int rodeoId, List<EventIds> eventIds);
  }
}
