/*
 * Declares an asynchronous source that opens a first page, advances past a given page, reads
 * numbered pages and yields batches.
 */
namespace MakerWorldMonitor;

using System.Threading;
using System.Threading.Tasks;

internal interface ICatchUpPageSource
{
    Task OpenFirstAsync(CancellationToken token);
    Task<bool> AdvanceAsync(CatchUpPage current, CancellationToken token);
    Task<CatchUpPage> ReadStableAsync(int page, CancellationToken token);
    Task YieldBatchAsync(int pages, CancellationToken token);
    bool IsCurrent { get; }
}
