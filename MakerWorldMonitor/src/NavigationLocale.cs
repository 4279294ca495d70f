/*
 * Supplies a localized left/right navigation prompt and tracks which of a fixed number of screens
 * is current during animated transitions. Begin moves Current to the target immediately and
 * returns a ticket, and Complete accepts only the latest ticket. Cancelled or superseded
 * transitions therefore cannot end a newer one, and after Stop every further transition is
 * refused.
 */
namespace MakerWorldMonitor;

internal static class NavigationLocale
{
    // Any screen index from 0 to 4 gives the same prompt.
    internal const int Open = 0;

    /// <summary>
    /// Keys are the codes produced by ObdazoLocale.Normalize, and lookup ignores case.
    /// </summary>
    private static readonly Dictionary<string, string> Prompts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EN"] = "LEFT ← PREVIOUS     NEXT → RIGHT", ["PL"] = "LEWA ← POPRZEDNI     NASTĘPNY → PRAWA",
        ["DE"] = "LINKS ← ZURÜCK     WEITER → RECHTS", ["FR"] = "GAUCHE ← PRÉCÉDENT     SUIVANT → DROITE",
        ["ES"] = "IZQUIERDA ← ANTERIOR     SIGUIENTE → DERECHA", ["IT"] = "SINISTRA ← INDIETRO     AVANTI → DESTRA",
        ["NL"] = "LINKS ← VORIGE     VOLGENDE → RECHTS", ["SV"] = "VÄNSTER ← FÖREGÅENDE     NÄSTA → HÖGER",
        ["HU"] = "BAL ← ELŐZŐ     KÖVETKEZŐ → JOBB", ["PT-BR"] = "ESQUERDA ← ANTERIOR     PRÓXIMO → DIREITA",
        ["RU"] = "СЛЕВА ← НАЗАД     ДАЛЕЕ → СПРАВА", ["JA"] = "左 ← 前へ     次へ → 右",
        ["KO"] = "왼쪽 ← 이전     다음 → 오른쪽", ["ZH-CN"] = "左侧 ← 上一页     下一页 → 右侧",
        ["ZH-TW"] = "左側 ← 上一頁     下一頁 → 右側", ["CS"] = "VLEVO ← PŘEDCHOZÍ     DALŠÍ → VPRAVO",
        ["UK"] = "ЛІВОРУЧ ← НАЗАД     ДАЛІ → ПРАВОРУЧ", ["EL"] = "ΑΡΙΣΤΕΡΑ ← ΠΙΣΩ     ΕΠΟΜΕΝΟ → ΔΕΞΙΑ",
        ["RO"] = "STÂNGA ← ÎNAPOI     URMĂTORUL → DREAPTA", ["TH"] = "ซ้าย ← ก่อนหน้า     ถัดไป → ขวา",
        ["TR"] = "SOL ← ÖNCEKİ     SONRAKİ → SAĞ", ["VI"] = "TRÁI ← TRƯỚC     TIẾP → PHẢI",
        ["ID"] = "KIRI ← SEBELUMNYA     BERIKUTNYA → KANAN"
    };

    /// <summary>
    /// Outside 0 to 4 the prompt is empty, and an unknown language falls back to the English entry.
    /// </summary>
    internal static string Text(string language, int currentScreen) =>
        currentScreen is < 0 or > 4 ? ""
            : Prompts.TryGetValue(ObdazoLocale.Normalize(language), out var value)
                ? value : Prompts["EN"];
}

public sealed class NavigationTransitionState
{
    private readonly int count;
    private long generation;
    public int Current { get; private set; }
    public bool Running { get; private set; }
    public bool Stopped { get; private set; }

    public NavigationTransitionState(int count, int initial = 0)
    {
        if (count < 1 || initial < 0 || initial >= count) throw new ArgumentOutOfRangeException(nameof(count));
        this.count = count;
        Current = initial;
    }

    public static int Next(int current, int direction, int count)
    {
        if (count < 1) throw new ArgumentOutOfRangeException(nameof(count));
        // Wraps in both directions because adding count after the first modulo cancels C#'s
        // negative remainder. For example, current 0, direction -1, count 5 gives (-1 % 5 + 5) % 5
        // = 4. The long cast keeps current + direction from overflowing.
        return (int)(((long)current + direction) % count + count) % count;
    }

    public bool Begin(int target, int direction, out Ticket ticket)
    {
        ticket = default;
        // Out-of-range targets and the current screen are rejected, so a no-op transition gets no
        // ticket.
        if (Stopped || target < 0 || target >= count || target == Current) return false;
        // Current advances at once, so a Begin during a running transition starts from the
        // previous target; Direction is reduced to -1, 0 or 1.
        ticket = new Ticket(unchecked(++generation), Current, target, Math.Sign(direction));
        Current = target;
        Running = true;
        return true;
    }

    public bool Complete(Ticket ticket)
    {
        // Only the newest ticket, whose target is still Current, can clear Running.
        if (Stopped || !Running || ticket.Id != generation || ticket.To != Current) return false;
        Running = false;
        return true;
    }

    public void Cancel()
    {
        // unchecked lets the counter wrap instead of throwing in a checked context.
        unchecked { generation++; }
        Running = false;
    }

    public void Stop()
    {
        Cancel();
        Stopped = true;
    }

    public readonly record struct Ticket(long Id, int From, int To, int Direction);
}
