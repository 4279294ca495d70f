using System;
using System.Text.Json;

namespace MakerWorldMonitor
{
    public sealed partial class HiddenMakerWorldEngine : IDisposable
    {
        private readonly partial record struct AccountRead(bool Authenticated, decimal TotalPoints, bool BalanceFound, bool Unavailable, bool SecurityBlock, decimal? Regular = null, decimal? Exclusive = null)
        {
            /// <summary>
            /// Found balances serialize as JSON with totalPoints, regularPoints and balanceExclusivePoints, where
            /// unset splits become null; otherwise only balanceStale true is sent.
            /// </summary>
            public string BalanceMessage => BalanceFound
                ? JsonSerializer.Serialize(new { totalPoints = TotalPoints, regularPoints = Regular, balanceExclusivePoints = Exclusive })
                : "{\"balanceStale\":true}";
        }
    }
}
