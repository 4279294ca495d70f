/*
 * Converts a points balance into as many €200 cards as fit, then €40 cards, and returns counts,
 * euro value, leftover points and progress toward each next card.
 */
namespace MakerWorldMonitor;

/// <summary>
/// EU gift card values use fixed total rates:
///   €40  = 524 points
///   €200 = 2 620 points
/// </summary>
internal static class GiftCardWallet
{
    internal const int Eu200Cost = 2620;
    internal const int Eu40Cost = 524;
    internal const int Eu200Value = 200;
    internal const int Eu40Value = 40;

    internal static Estimate Calculate(decimal availablePoints)
    {
        // Negative balances count as zero, so no count or remainder goes negative.
        decimal points = Math.Max(0m, availablePoints);
        decimal cards200 = decimal.Floor(points / Eu200Cost);
        decimal afterEu200 = points % Eu200Cost;
        // For example, 3000 points buy one €200 card and leave 380, which buys no €40 card.
        decimal cards40 = decimal.Floor(afterEu200 / Eu40Cost);
        decimal afterAllCards = afterEu200 % Eu40Cost;
        decimal pointsUsed = points - afterAllCards;
        decimal euro = cards200 * Eu200Value + cards40 * Eu40Value;
        // Progress toward €200 uses the remainder before €40 cards, so 380 needs 2240 more, while
        // €40 progress is 380 of 524, or 72.5%.
        return new Estimate(
            points,
            cards200,
            cards40,
            pointsUsed,
            afterAllCards,
            euro,
            Eu40Cost - afterAllCards,
            100d * (double)afterAllCards / Eu40Cost,
            Eu200Cost - afterEu200,
            100d * (double)afterEu200 / Eu200Cost);
    }

    internal readonly record struct Estimate(
        decimal AvailablePoints,
        decimal Cards200,
        decimal Cards40,
        decimal PointsUsed,
        decimal PointsLeft,
        decimal TotalEuro,
        decimal PointsToNext40,
        double Next40ProgressPercent,
        decimal PointsToNext200,
        double Next200ProgressPercent);

}
