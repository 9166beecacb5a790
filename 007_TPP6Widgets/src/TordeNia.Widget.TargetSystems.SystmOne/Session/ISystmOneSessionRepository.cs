/*
 * Asynchronous store for SystmOne filing operations still pending, letting callers list them,
 * queue new ones and remove them.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
    public interface ISystmOneSessionRepository
    {
        Task<SystmOneFilingOperation[]> GetPendingFilingOperationsAsync();
        Task AddPendingFilingOperationAsync(SystmOneFilingOperation operation);
        Task DeletePendingFilingOperationAsync(SystmOneFilingOperation operation);
    }
}
