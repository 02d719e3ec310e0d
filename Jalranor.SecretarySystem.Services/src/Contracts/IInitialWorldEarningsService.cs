/*
 * Declares a single async call that captures initial world earnings for a rodeo.
 */
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
  public interface IInitialWorldEarningsService
  {
    Task CaptureForRodeoAsync(int rodeoId);
  }
}
