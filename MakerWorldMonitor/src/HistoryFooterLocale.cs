/*
 * Maps a language code to four footer labels. Lookup ignores case, and a null or unlisted code
 * falls back to the English set.
 */
namespace MakerWorldMonitor;

/// <summary>Shared footer strings per language with an EN fallback for unknown values.</summary>
internal static class HistoryFooterLocale
{
    /// <summary>
    /// Text for the transaction count, the saved state, the live state and the syncing state. Every
    /// language listed uses the same "LIVE" label.
    /// </summary>
    internal sealed record Labels(
        string Transactions,
        string Saved,
        string Live,
        string Syncing);

    /// <summary>
    /// Keys compare case-insensitively, so "pt-br" and "PT-BR" resolve alike. Regional codes must
    /// match a key exactly, so "PT" or "ZH" on its own falls back to English.
    /// </summary>
    private static readonly Dictionary<string, Labels> LabelsByLocale =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = new("transactions", "saved", "LIVE", "SYNCING"),
            ["PL"] = new("transakcji", "zapisano", "LIVE", "SYNCHRONIZACJA"),
            ["DE"] = new("Transaktionen", "gespeichert", "LIVE", "SYNCHRONISIERUNG"),
            ["FR"] = new("transactions", "enregistrées", "LIVE", "SYNCHRO"),
            ["ES"] = new("transacciones", "guardadas", "LIVE", "SINCRONIZANDO"),
            ["IT"] = new("transazioni", "salvate", "LIVE", "SINCRONIZZAZIONE"),
            ["NL"] = new("transacties", "opgeslagen", "LIVE", "SYNCHRONISEREN"),
            ["SV"] = new("transaktioner", "sparade", "LIVE", "SYNKRONISERAR"),
            ["HU"] = new("tranzakció", "mentve", "LIVE", "SZINKRONIZÁLÁS"),
            ["PT-BR"] = new("transações", "salvas", "LIVE", "SINCRONIZANDO"),
            ["RU"] = new("транзакций", "сохранено", "LIVE", "СИНХРОНИЗАЦИЯ"),
            ["JA"] = new("件の取引", "保存", "LIVE", "同期中"),
            ["KO"] = new("거래", "저장됨", "LIVE", "동기화 중"),
            ["ZH-CN"] = new("笔交易", "已保存", "LIVE", "同步中"),
            ["ZH-TW"] = new("筆交易", "已儲存", "LIVE", "同步中"),
            ["CS"] = new("transakcí", "uloženo", "LIVE", "SYNCHRONIZACE"),
            ["UK"] = new("транзакцій", "збережено", "LIVE", "СИНХРОНІЗАЦІЯ"),
            ["EL"] = new("συναλλαγές", "αποθηκεύτηκαν", "LIVE", "ΣΥΓΧΡΟΝΙΣΜΟΣ"),
            ["RO"] = new("tranzacții", "salvate", "LIVE", "SINCRONIZARE"),
            ["TH"] = new("ธุรกรรม", "บันทึกแล้ว", "LIVE", "กำลังซิงค์"),
            ["TR"] = new("işlem", "kaydedildi", "LIVE", "EŞİTLENİYOR"),
            ["VI"] = new("giao dịch", "đã lưu", "LIVE", "ĐANG ĐỒNG BỘ"),
            ["ID"] = new("transaksi", "tersimpan", "LIVE", "SINKRONISASI"),
        };

    /// <summary>
    /// A null language is looked up as "EN". Any code missing from the table returns the English
    /// labels instead of throwing.
    /// </summary>
    internal static Labels For(string? language) =>
        LabelsByLocale.TryGetValue(language ?? "EN", out var labels) ? labels : LabelsByLocale["EN"];
}
