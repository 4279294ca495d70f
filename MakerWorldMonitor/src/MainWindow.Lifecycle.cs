/*
 * Builds the window's static lookup tables and drives its lifecycle: loading, layout changes,
 * refreshing the visible screen and closing. The static constructor fills two localisation tables
 * and a brush palette for each operational state, once per process. On Loaded, the window hooks
 * system time events once, recovers or restores saved state, starts the splash, then starts the
 * hidden engine or shows the privacy gate depending on whether the acceptance file exists. Closing
 * takes two passes. The first cancels the close, stops window tasks and the engine within bounded
 * waits, then posts Close again. The second pass finds engineStoppedForExit set, saves placement
 * and lets the window close.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Forms = System.Windows.Forms;

namespace MakerWorldMonitor;

public partial class MainWindow : Window
{
    /// <summary>
    /// Runs once, before the first MainWindow is created or any static member is used, so every
    /// table below is ready before Loaded or any refresh reads it.
    /// </summary>
    static MainWindow()
    {
        // The CurrencyLabels rows follow this order position by position. For example, index 1 is
        // PL, and the settings row holds "Ustawienia" there. A language added here needs an entry
        // at the matching index in each row.
        CurrencyLanguages = new[] { "EN", "PL", "DE", "FR", "ES", "IT", "NL", "SV", "HU", "PT-BR", "RU", "JA", "KO", "ZH-CN", "ZH-TW", "CS", "UK", "EL", "RO", "TH", "TR", "VI", "ID" };
        // Keyed by settings-section identifier. Each value is one translated string per
        // CurrencyLanguages entry, in the same order.
        CurrencyLabels = new Dictionary<string, string[]>
        {
            ["settings"] = new[] { "Settings", "Ustawienia", "Einstellungen", "Paramètres", "Configuración", "Impostazioni", "Instellingen", "Inställningar", "Beállítások", "Configurações", "Настройки", "設定", "설정", "设置", "設定", "Nastavení", "Налаштування", "Ρυθμίσεις", "Setări", "การตั้งค่า", "Ayarlar", "Cài đặt", "Pengaturan" },
            ["general"] = new[] { "GENERAL", "OGÓLNE", "ALLGEMEIN", "GÉNÉRAL", "GENERAL", "GENERALE", "ALGEMEEN", "ALLMÄNT", "ÁLTALÁNOS", "GERAL", "ОБЩИЕ", "一般", "일반", "常规", "一般", "OBECNÉ", "ЗАГАЛЬНІ", "ΓΕΝΙΚΑ", "GENERAL", "ทั่วไป", "GENEL", "CHUNG", "UMUM" },
            ["currency"] = new[] { "Display currency", "Waluta wyświetlania", "Anzeigewährung", "Devise affichée", "Moneda mostrada", "Valuta visualizzata", "Weergavevaluta", "Visningsvaluta", "Megjelenített pénznem", "Moeda exibida", "Валюта отображения", "表示通貨", "표시 통화", "显示货币", "顯示貨幣", "Měna zobrazení", "Валюта відображення", "Νόμισμα εμφάνισης", "Moneda afișată", "สกุลเงินที่แสดง", "Görüntüleme para birimi", "Tiền tệ hiển thị", "Mata uang tampilan" },
            ["currency_help"] = new[] { "Independent from app language. MakerWorld base data stays in USD.", "Niezależna od języka aplikacji. Dane bazowe MakerWorld pozostają w USD.", "Unabhängig von der App-Sprache. MakerWorld-Basisdaten bleiben in USD.", "Indépendante de la langue de l’application. Les données MakerWorld restent en USD.", "Independiente del idioma de la aplicación. Los datos base de MakerWorld siguen en USD.", "Indipendente dalla lingua dell’app. I dati base MakerWorld restano in USD.", "Onafhankelijk van de app-taal. MakerWorld-basisgegevens blijven in USD.", "Oberoende av appens språk. MakerWorlds grunddata förblir i USD.", "Független az alkalmazás nyelvétől. A MakerWorld alapadatai USD-ben maradnak.", "Independente do idioma do app. Os dados base do MakerWorld permanecem em USD.", "Не зависит от языка приложения. Базовые данные MakerWorld остаются в USD.", "アプリ言語とは独立しています。MakerWorld の元データは USD のままです。", "앱 언어와 무관합니다. MakerWorld 원본 데이터는 USD로 유지됩니다.", "独立于应用语言。MakerWorld 原始数据保持 USD。", "獨立於應用語言。MakerWorld 原始資料保持 USD。", "Nezávislé na jazyku aplikace. Základní data MakerWorld zůstávají v USD.", "Незалежно від мови програми. Базові дані MakerWorld залишаються в USD.", "Ανεξάρτητο από τη γλώσσα της εφαρμογής. Τα αρχικά δεδομένα MakerWorld παραμένουν σε USD.", "Independentă de limba aplicației. Datele de bază MakerWorld rămân în USD.", "ไม่ขึ้นกับภาษาของแอป ข้อมูลต้นฉบับของ MakerWorld ยังคงเป็น USD", "Uygulama dilinden bağımsızdır. MakerWorld temel verileri USD olarak kalır.", "Độc lập với ngôn ngữ ứng dụng. Dữ liệu gốc MakerWorld vẫn giữ bằng USD.", "Tidak tergantung bahasa aplikasi. Data dasar MakerWorld tetap dalam USD." },
            ["apply"] = new[] { "APPLY CURRENCY", "ZASTOSUJ WALUTĘ", "WÄHRUNG ANWENDEN", "APPLIQUER LA DEVISE", "APLICAR MONEDA", "APPLICA VALUTA", "VALUTA TOEPASSEN", "ANVÄND VALUTA", "PÉNZNEM ALKALMAZÁSA", "APLICAR MOEDA", "ПРИМЕНИТЬ ВАЛЮТУ", "通貨を適用", "통화 적용", "应用货币", "套用貨幣", "POUŽÍT MĚNU", "ЗАСТОСУВАТИ ВАЛЮТУ", "ΕΦΑΡΜΟΓΗ ΝΟΜΙΣΜΑΤΟΣ", "APLICĂ MONEDA", "ใช้สกุลเงิน", "PARA BİRİMİNİ UYGULA", "ÁP DỤNG TIỀN TỆ", "TERAPKAN MATA UANG" },
            ["advanced"] = new[] { "ADVANCED", "ZAAWANSOWANE", "ERWEITERT", "AVANCÉ", "AVANZADO", "AVANZATE", "GEAVANCEERD", "AVANCERAT", "SPECIÁLIS", "AVANÇADO", "ДОПОЛНИТЕЛЬНО", "詳細設定", "고급", "高级", "進階", "POKROČILÉ", "ДОДАТКОВО", "ΓΙΑ ΠΡΟΧΩΡΗΜΕΝΟΥΣ", "AVANSAT", "ขั้นสูง", "GELİŞMİŞ", "NÂNG CAO", "LANJUTAN" },
            ["audit"] = new[] { "SCAN AUDIT", "RAPORT SKANOWANIA", "SCAN-AUDIT", "AUDIT DU SCAN", "AUDITORÍA DE ESCANEO", "AUDIT SCANSIONE", "SCANAUDIT", "SKANNINGSKONTROLL", "VIZSGÁLATI JELENTÉS", "AUDITORIA DE VARREDURA", "АУДИТ СКАНИРОВАНИЯ", "スキャン監査", "스캔 감사", "扫描审计", "掃描稽核", "AUDIT SKENOVÁNÍ", "АУДИТ СКАНУВАННЯ", "ΕΛΕΓΧΟΣ ΣΑΡΩΣΗΣ", "AUDIT SCANARE", "ตรวจสอบการสแกน", "TARAMA DENETİMİ", "KIỂM TRA QUÉT", "AUDIT PEMINDAIAN" },
            ["audit_help"] = new[] { "Open the technical history report, export/import tools and rescan controls.", "Otwiera techniczny raport historii, narzędzia eksportu/importu i sterowanie rescanem.", "Öffnet den technischen Verlaufsbericht, Export-/Import-Werkzeuge und Rescan-Steuerung.", "Ouvre le rapport technique d’historique, les outils d’export/import et les commandes de rescannage.", "Abre el informe técnico del historial, las herramientas de exportación/importación y los controles de reescaneo.", "Apre il rapporto tecnico della cronologia, gli strumenti di esportazione/importazione e i controlli di nuova scansione.", "Opent het technische geschiedenisrapport, export-/importhulpmiddelen en rescanknoppen.", "Öppnar den tekniska historikrapporten, export-/importverktyg och rescankontroller.", "Megnyitja a technikai előzményjelentést, az export/import eszközöket és az újraszkennelés vezérlőit.", "Abre o relatório técnico do histórico, ferramentas de exportação/importação e controles de nova varredura.", "Открывает технический отчёт истории, инструменты экспорта/импорта и управление повторным сканированием.", "技術履歴レポート、エクスポート/インポート、再スキャン操作を開きます。", "기술 기록 보고서, 내보내기/가져오기 도구 및 재스캔 제어를 엽니다.", "打开技术历史报告、导出/导入工具和重新扫描控制。", "打開技術歷史報告、匯出/匯入工具與重新掃描控制。", "Otevře technickou zprávu historie, nástroje exportu/importu a ovládání nového skenu.", "Відкриває технічний звіт історії, інструменти експорту/імпорту та керування повторним скануванням.", "Ανοίγει την τεχνική αναφορά ιστορικού, τα εργαλεία εξαγωγής/εισαγωγής και τους ελέγχους επανασάρωσης.", "Deschide raportul tehnic al istoricului, uneltele de export/import și controalele de rescanare.", "เปิดรายงานประวัติทางเทคนิค เครื่องมือส่งออก/นำเข้า และการควบคุมการสแกนใหม่", "Teknik geçmiş raporunu, dışa/içe aktarma araçlarını ve yeniden tarama kontrollerini açar.", "Mở báo cáo lịch sử kỹ thuật, công cụ xuất/nhập và điều khiển quét lại.", "Membuka laporan riwayat teknis, alat ekspor/impor, dan kontrol pemindaian ulang." },
            ["notifications"] = new[] { "Notifications & Rewards", "Powiadomienia i nagrody", "Benachrichtigungen & Belohnungen", "Notifications et récompenses", "Notificaciones y recompensas", "Notifiche e ricompense", "Meldingen en beloningen", "Aviseringar och belöningar", "Értesítések és jutalmak", "Notificações e recompensas", "Уведомления и награды", "通知と報酬", "알림 및 보상", "通知与奖励", "通知與獎勵", "Oznámení a odměny", "Сповіщення та нагороди", "Ειδοποιήσεις και ανταμοιβές", "Notificări și recompense", "การแจ้งเตือนและรางวัล", "Bildirimler ve ödüller", "Thông báo & phần thưởng", "Notifikasi & hadiah" },
            ["note"] = new[] { "Rates update daily. Offline uses cached rates or USD fallback.", "Kursy aktualizowane codziennie. Offline używany jest zapisany kurs lub awaryjnie USD.", "Kurse werden täglich aktualisiert. Offline gilt der gespeicherte Kurs oder ersatzweise USD.", "Les taux sont mis à jour chaque jour. Hors ligne : taux en cache ou secours USD.", "Los tipos se actualizan a diario. Sin conexión: tipo en caché o USD de respaldo.", "I tassi si aggiornano ogni giorno. Offline: tasso memorizzato o USD di fallback.", "Koersen worden dagelijks bijgewerkt. Offline: cachekoers of USD als terugval.", "Kurser uppdateras dagligen. Offline används cachead kurs eller USD som reserv.", "Az árfolyamok naponta frissülnek. Offline a gyorsítótárazott árfolyam vagy az USD-tartalék használatos.", "As taxas são atualizadas diariamente. Offline usa taxa em cache ou USD de reserva.", "Курсы обновляются ежедневно. Офлайн: кэшированный курс или резервный USD.", "レートは毎日更新されます。オフライン時はキャッシュ済みレート、なければ USD を使用します。", "환율은 매일 갱신됩니다. 오프라인에서는 캐시된 환율 또는 USD 대체값을 사용합니다.", "汇率每日更新。离线时使用缓存汇率，否则回退到 USD。", "匯率每日更新。離線時使用快取匯率，否則回退為 USD。", "Kurzy se aktualizují denně. Offline se použije uložený kurz nebo záložní USD.", "Курси оновлюються щодня. Офлайн використовується кешований курс або резервний USD.", "Οι ισοτιμίες ενημερώνονται καθημερινά. Εκτός σύνδεσης χρησιμοποιείται αποθηκευμένη ισοτιμία ή εφεδρικό USD.", "Cursurile se actualizează zilnic. Offline se folosește cursul din cache sau USD de rezervă.", "อัตราแลกเปลี่ยนอัปเดตทุกวัน ออฟไลน์ใช้เรตที่แคชไว้หรือใช้ USD สำรอง", "Kurlar her gün güncellenir. Çevrimdışı modda önbellek kuru veya yedek USD kullanılır.", "Tỷ giá cập nhật hằng ngày. Ngoại tuyến dùng tỷ giá đã lưu hoặc USD dự phòng.", "Kurs diperbarui setiap hari. Saat offline dipakai kurs cache atau USD cadangan." },
        };
        // Enum.GetValues covers every defined OperationalState, so a lookup by any declared state
        // finds an entry. The brushes are built once here and shared, not created on each repaint.
        statusPaint = Enum.GetValues<OperationalState>().ToDictionary(s => s, s =>
        {
            var palette = OperationalColors.For(s);
            // The tuple holds the text, dot, background and border brushes, plus the dot colour as
            // a plain Color for uses that need a Color rather than a Brush. ColorConverter throws
            // on a string it cannot parse. Because this runs in the static constructor, such a
            // failure surfaces as a TypeInitializationException and MainWindow cannot be used.
            return (ToBrush(palette.Text), ToBrush(palette.Dot), ToBrush(palette.Background), ToBrush(palette.Border), (Color)ColorConverter.ConvertFromString(palette.Dot));
        });
        // -1 is the Win32 HWND_TOPMOST marker, which SetWindowPos treats as "place above all
        // non-topmost windows".
        HwndTopmost = new IntPtr(-1);
        // Each array is ordered English, German, Polish (for example "EXPENSES", "AUSGABEN",
        // "WYDATKI"). This differs from CurrencyLanguages, where PL is second, and matches the
        // argument order of the L(...) calls in this class.
        Labels = new Dictionary<string, string[]>
        {
            ["ExpensesTabLabel"] = new[] { "EXPENSES", "AUSGABEN", "WYDATKI" },
            ["ExpensesTimeHeaderLabel"] = new[] { "DATE", "DATUM", "DATA" },
            ["ExpensesDetailsHeaderLabel"] = new[] { "TRANSACTION", "TRANSAKTION", "TRANSAKCJA" },
            ["ExpensesPointsHeaderLabel"] = new[] { "POINTS", "PUNKTE", "PUNKTY" },
            ["TotalExpenseCountLabel"] = new[] { "TOTAL EXPENSE TRANSACTIONS", "AUSGABEN GESAMT", "LICZBA WYDATKÓW" },
            ["TotalExpensePointsLabel"] = new[] { "TOTAL POINTS SPENT", "PUNKTE AUSGEGEBEN", "SUMA WYDANYCH PUNKTÓW" },
            ["ColorThemeLabel"] = new[] { "COLOR THEME", "FARBTHEMA", "MOTYW" },
            ["NightModeLabel"] = new[] { "NIGHT MODE", "NACHTMODUS", "TRYB NOCNY" },
            ["SelectColorThemeLabel"] = new[] { "SELECT COLOR THEME", "FARBTHEMA WÄHLEN", "WYBIERZ MOTYW" },
            ["SystemLiveLabel"] = new[] { "SYSTEM LIVE", "SYSTEM AKTIV", "SYSTEM AKTYWNY" },
            ["MakerWorldPointsLabel"] = new[] { "MAKERWORLD POINTS", "MAKERWORLD PUNKTE", "PUNKTY MAKERWORLD" },
            ["LiveTodayLabel"] = new[] { "TODAY", "HEUTE", "DZISIAJ" },
            ["DownloadsLabel"] = new[] { "DOWNLOADS", "DOWNLOADS", "POBRANIA" },
            ["ReachLabel"] = new[] { "TOTAL REACH", "GESAMT", "ŁĄCZNIE" },
            ["PrintsLabel"] = new[] { "PRINTS", "DRUCKE", "WYDRUKI" },
            ["MakesLabel"] = new[] { "MAKES", "DRUCKE", "REALIZACJE" },
            ["BoostsLabel"] = new[] { "BOOSTS", "BOOSTS", "BOOSTY" },
            ["SupportLabel"] = new[] { "SUPPORT", "SUPPORT", "WSPARCIE" },
            ["LikesLabel"] = new[] { "LIKES", "LIKES", "POLUBIENIA" },
            ["FollowersLabel"] = new[] { "FOLLOWERS", "FOLLOWER", "OBSERWUJĄCY" },
            ["ExclusiveCashLabel"] = new[] { "EXCLUSIVE CASH", "EXKLUSIV-CASH", "ŚRODKI EXCLUSIVE" },
            ["CashValueLabel"] = new[] { "AVAILABLE CASH VALUE", "VERFÜGBARES GUTHABEN", "DOSTĘPNE ŚRODKI" },
            ["ExclusivePointsLabel"] = new[] { "EXCLUSIVE POINTS", "EXKLUSIV-PUNKTE", "PUNKTY EXCLUSIVE" },
            ["DailyTitleLabel"] = new[] { "DAILY POINTS", "TAGESPUNKTE", "PUNKTY DZIENNE" },
            ["TodayEarnedLabel"] = new[] { "TODAY EARNED", "HEUTE ERHALTEN", "ZDOBYTE DZIŚ" },
            ["YesterdayEarnedLabel"] = new[] { "YESTERDAY EARNED", "GESTERN ERHALTEN", "ZDOBYTE WCZORAJ" },
            ["DayStartLabel"] = new[] { "DAY START", "TAGESSTART", "STAN NA START" },
            ["CurrentBalanceLabel"] = new[] { "CURRENT BALANCE", "PUNKTESTAND", "STAN PUNKTÓW" },
            ["Average7Label"] = new[] { "7-DAY AVERAGE", "7-TAGE-SCHNITT", "ŚREDNIA 7 DNI" },
            ["Average30Label"] = new[] { "30-DAY AVERAGE", "30-TAGE-SCHNITT", "ŚREDNIA 30 DNI" },
            ["BestDayLabel"] = new[] { "BEST DAY", "REKORDTAG", "REKORD DNIA" },
            ["ModelsTitleLabel"] = new[] { "ALL MODELS", "ALLE MODELLE", "WSZYSTKIE MODELE" },
            ["ModelsSubtitleLabel"] = new[] { "TRANSACTION HISTORY / POINT RANKING", "TRANSAKTIONEN / PUNKTERANGLISTE", "HISTORIA TRANSAKCJI / RANKING" },
            ["ByPointsLabel"] = new[] { "MOST POINTS", "MEISTE PUNKTE", "NAJWIĘCEJ PUNKTÓW" },
            ["AppearancesLabel"] = new[] { "APPEARANCES", "EINTRÄGE", "WYSTĄPIENIA" },
            ["ModelLabel"] = new[] { "MODEL", "MODELL", "MODEL" },
            ["GoalTitleLabel"] = new[] { "POINT GOAL", "PUNKTEZIEL", "CEL PUNKTOWY" },
            ["TargetLabel"] = new[] { "TARGET", "ZIEL", "CEL" },
            ["PointsTargetLabel"] = new[] { "POINTS TARGET", "PUNKTEZIEL", "CEL W PUNKTACH" },
            ["GoalCurrentLabel"] = new[] { "CURRENT", "AKTUELL", "OBECNIE" },
            ["RemainingLabel"] = new[] { "REMAINING", "VERBLEIBEND", "POZOSTAŁO" },
            ["PointsColumnLabel"] = new[] { "POINTS", "PUNKTE", "PUNKTY" },
            ["LogoutLabel"] = new[] { "LOGOUT", "ABMELDEN", "WYLOGUJ" },
            ["PointsTabLabel"] = new[] { "POINTS", "PUNKTE", "PUNKTY" },
            ["RewardsHistoryButtonLabel"] = new[] { "REWARDS", "BELOHNUNGEN", "NAGRODY" },
            ["BoostsTabLabel"] = new[] { "BOOSTS", "BOOSTS", "BOOSTY" },
            ["AuditButtonLabel"] = new[] { "SCAN AUDIT", "SCAN-PRÜFUNG", "RAPORT SKANU" },
            ["RewardsTimeHeaderLabel"] = new[] { "TIME", "ZEIT", "CZAS" },
            ["RewardsModelHeaderLabel"] = new[] { "REWARD / MODEL", "BELOHNUNG / MODELL", "NAGRODA / MODEL" },
            ["RewardsPointsHeaderLabel"] = new[] { "POINTS", "PUNKTE", "PUNKTY" },
            ["TodayRewardCountLabel"] = new[] { "REWARDS RECEIVED TODAY", "HEUTE ERHALTENE BELOHNUNGEN", "NAGRODY OTRZYMANE DZISIAJ" },
            ["TodayRewardCountSubtitle"] = new[] { "Individual non-boost rewards", "Einzelne Belohnungen ohne Boosts", "Nagrody bez boostów" },
            ["TodayRewardPointsLabel"] = new[] { "REWARD POINTS TODAY", "BELOHNUNGSPUNKTE HEUTE", "PUNKTY Z NAGRÓD DZISIAJ" },
            ["TodayRewardPointsSubtitle"] = new[] { "Points earned without boosts", "Punkte aus Belohnungen ohne Boosts", "Punkty zdobyte bez boostów" },
            ["BoostTimeLabel"] = new[] { "TIME", "ZEIT", "GODZINA" },
            ["BoostModelLabel"] = new[] { "MODEL", "MODELL", "MODEL" },
            ["BoostPointsLabel"] = new[] { "POINTS", "PUNKTE", "PUNKTY" },
            ["TodayBoostCountLabel"] = new[] { "BOOSTS RECEIVED TODAY", "HEUTIGE BOOSTS", "DZISIEJSZE BOOSTY" },
            ["TodayBoostCountSubtitle"] = new[] { "Individual boost transactions", "Einzelne Boost-Transaktionen", "Liczba otrzymanych boostów" },
            ["TodayBoostPointsLabel"] = new[] { "BOOST POINTS TODAY", "HEUTIGE BOOST-PUNKTE", "PUNKTY Z BOOSTÓW DZISIAJ" },
            ["TodayBoostPointsSubtitle"] = new[] { "Points earned through boosts", "Punkte aus Boosts", "Punkty zdobyte dzięki boostom" },
            ["AuditDialogTitle"] = new[] { "SCAN AUDIT", "SCAN-PRÜFUNG", "RAPORT SKANOWANIA" },
            ["AuditDialogSubtitle"] = new[] { "LOCAL TRANSACTION INTEGRITY REPORT", "BERICHT ZUR LOKALEN DATENPRÜFUNG", "KONTROLA SPÓJNOŚCI LOKALNYCH TRANSAKCJI" },
            ["AuditAccountLabel"] = new[] { "ACCOUNT", "KONTO", "KONTO" },
            ["AuditStatusLabel"] = new[] { "INTEGRITY STATUS", "PRÜFSTATUS", "STATUS SPÓJNOŚCI" },
            ["AuditPagesLabel"] = new[] { "PAGES SCANNED", "GESCANNTE SEITEN", "ZESKANOWANE STRONY" },
            ["AuditRowsLabel"] = new[] { "TRANSACTIONS", "TRANSAKTIONEN", "TRANSAKCJE" },
            ["AuditLastScanLabel"] = new[] { "LAST FULL SCAN (UTC)", "LETZTER VOLLSCAN (UTC)", "OSTATNI PEŁNY SKAN (UTC)" },
            ["AuditLiveLabel"] = new[] { "LAST LIVE UPDATE (UTC)", "LETZTES LIVE-UPDATE (UTC)", "OSTATNIA AKTUALIZACJA (UTC)" },
            ["AuditHashLabel"] = new[] { "LOCAL CHECKSUM (SHA-256)", "LOKALE PRÜFSUMME (SHA-256)", "SUMA KONTROLNA (SHA-256)" },
            ["AuditCopyLabel"] = new[] { "COPY REPORT", "BERICHT KOPIEREN", "KOPIUJ RAPORT" },
            ["AuditCloseLabel"] = new[] { "CLOSE", "SCHLIESSEN", "ZAMKNIJ" },
            ["CashLiveLabel"] = new[] { "LIVE", "AKTUELL", "AKTUALNE" },
            ["CashRateLabel"] = new[] { "$0.066 / POINT", "$0.066 / PUNKT", "$0.066 / PUNKT" },
            ["ExitLabel"] = new[] { "ESC / F11 FULLSCREEN", "ESC / F11 VOLLBILD", "ESC / F11 PEŁNY EKRAN" },
        };
    }

    /// <summary>
    /// Reads the language field at call time, so the text follows a language switch without any
    /// cached copy.
    /// </summary>
    private string GiftCardText(int key) => GiftCardWalletLocale.Text(language, key);
    /// <summary>
    /// Thin alias so summary tiles share FormatSummaryPoints' formatting.
    /// </summary>
    private string SummaryPoints(decimal value) => FormatSummaryPoints(value);
    /// <summary>
    /// Runs a deferred repaint of whichever screen is current, then applies import placeholders and
    /// tries to start the dashboard reward.
    /// </summary>
    private void RefreshPendingScreen()
    {
        // Cleared before any early return or refresh work, so a refresh requested while this one
        // runs can be scheduled again instead of being dropped.
        pendingScreenRefresh = null;
        // Once presentation has stopped or shutdown has begun, no screen is touched. That keeps
        // refreshes from running against controls being torn down during Window_Closing.
        if (presentationStopped || shutdownRequested) return;
        try
        {
            // Screens 0 and 1 share the daily view, 2 is models, 3 is the seven-day view and 4 is
            // analytics. Any other value skips straight to the steps after the switch.
            switch (currentScreen)
            {
                case 0:
                case 1: RefreshDailyScreen(); break;
                case 2:
                    // The ranking is rebuilt before the tab is updated, so UpdateModelsTab(false)
                    // works on fresh top-model data.
                    RefreshTopModels();
                    UpdateModelsTab(false);
                    break;
                case 3:
                    RefreshSevenDayAnalytics();
                    break;
                case 4:
                    RefreshAnalytics();
                    break;
            }
            // Runs for every screen value, including unmatched ones, so placeholders and the
            // dashboard reward check do not depend on which tab is visible.
            ApplyInitialImportPlaceholders();
            TryStartDashboardReward();
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged. The exception stops here and never reaches
            // the dispatcher, so one failed refresh leaves the window running.
            App.Log("PRESENTATION REFRESH FAILED: " + ex.GetType().Name);
        }
    }

    /// <summary>
    /// Uses the current language like GiftCardText, so tray strings are rebuilt in whatever
    /// language is active when called.
    /// </summary>
    private string TrayText(string en) => ObdazoLocale.TrayText(language, en);

    /// <summary>
    /// Startup entry point once the visual tree is ready. Every step that needs a live window
    /// (dialogs, splash, scan dock, engine) starts here rather than in the constructor.
    /// </summary>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        App.Log("Window Loaded");
        // WPF can raise Loaded more than once for a window. The flag keeps each static
        // SystemEvents handler attached a single time.
        if (!observingTimeChanges)
        {
            // Local-calendar rollover and language changes happen without restarting the plugin.
            Microsoft.Win32.SystemEvents.TimeChanged += OnSystemTimeChanged;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnTimePreferenceChanged;
            observingTimeChanges = true;
        }
        // The scan dock window is created only on the first Loaded. Later resize, move and
        // visibility handlers only reposition or show it.
        if (scanDockWindow is null) InitializeHistoryScanDock();
        // Runs only when state writes are blocked and an account file is known. Recovery is
        // offered first, then the current day is ensured, then points are reset to the last
        // observed balance if one was ever set. Only after that is the daily data rebuilt from
        // transactions and the audit status refreshed. This order means the rebuild sees a
        // possibly recovered state and the correct day.
        if (stateWriteBlocked && accountDataFile is not null) { OfferVerifiedBackupRecovery(DataFile); EnsureCurrentDay(); if (state.BalanceInitialized) points = state.LastObservedBalance; RebuildDailyFromTransactions(); UpdateHistoryAuditStatus(); }
        if (stateWriteBlocked && !string.IsNullOrWhiteSpace(stateRecoveryNotice))
        {
            // The notice is copied and then cleared, so it is shown once even if Loaded runs
            // again.
            var notice = stateRecoveryNotice; stateRecoveryNotice = "";
            // BeginInvoke defers the dialog until Loaded has returned, so the modal prompt does
            // not block the rest of startup. The recovery text goes in the English slot, with
            // empty German and Polish slots.
            Dispatcher.BeginInvoke(new Action(() => ThemedDialog.Inform(this, L("DATABASE RECOVERY", "DATENBANK-WIEDERHERSTELLUNG", "ODZYSKIWANIE BAZY"), L(notice, "", ""), L("OK", "OK", "ROZUMIEM"))));
        }
        // Records the UTC moment the splash began, giving splash timing a fixed reference.
        splashStarted = DateTime.UtcNow;
        startupDiagnosticId = ActionDiagnostics.NewId("STARTUP");
        // Registers a "startup-ready" expectation with a 125-second allowance under a new STARTUP
        // id. The sentence lists the outcomes that count as a ready start.
        ActionDiagnostics.Expect(startupDiagnosticId, "startup-ready", TimeSpan.FromSeconds(125),
            "Verified monitoring, owned scan in progress, saved-history restoration or evidenced offline fallback");

        // The splash visuals and stage 1 are set before the timer starts, so the first Tick
        // already has a stage to show.
        StartSplashVisuals();
        SetSplashStage(1, "Initializing LandeRen...");
        splashTimer.Tick += (_, _) => UpdateSplash();
        splashTimer.Start();
        // Goal and header layout are computed once here. The SizeChanged handler repeats them
        // whenever the window is resized.
        UpdateGoal();
        UpdateResponsiveHeader();

        // Acceptance is judged only by the file's presence. Its contents are not read.
        privacyAccepted = File.Exists(privacyAcceptanceFile);
        if (privacyAccepted)
        {
            // Paint only the last complete, showing-account audit behind the
            // splash. It is never the final dashboard until a private owner read and
            // SYSTEM LIVE prove the same account.
            if (!stateWriteBlocked && state.ImportComplete && lastScanAudit is not null
                && ValidateAudit(lastScanAudit) && accountDataFile is not null)
            {
                App.Log("STARTUP FIX44: verified local history loaded behind splash; waiting for private owner and SYSTEM LIVE before dashboard.");
                // Moves the splash to stage 2 only when writes are allowed, import completed, the
                // last audit exists and validates, and an account file is known. Otherwise the
                // splash stays at stage 1.
                SetSplashStage(2, "VERIFYING SAVED SESSION");
            }
            // The engine starts whenever privacy is accepted, whether or not saved history passed
            // the checks above. Those checks only decide the splash stage.
            StartHiddenEngine();
        }
        else ShowPrivacyGate();
    }

    /// <summary>
    /// Header and goal are laid out before the creator name and scan dock are adjusted to the new
    /// size.
    /// </summary>
    private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e) { UpdateResponsiveHeader(); UpdateGoal(); UpdateCreatorName(); RepositionHistoryScanDock(); }
    /// <summary>
    /// The dock is a separate window, so it is moved whenever the main window moves to keep them
    /// aligned.
    /// </summary>
    private void MainWindow_LocationChanged(object sender, EventArgs e)
    {
        RepositionHistoryScanDock();
    }
    /// <summary>
    /// Showing or hiding the main window shows or hides the dock with it.
    /// </summary>
    private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        RefreshHistoryScanDockVisibility();
    }
    /// <summary>
    /// A minimise, maximise or restore both changes where the dock belongs and whether it should be
    /// visible, so both are recomputed.
    /// </summary>
    private void MainWindow_StateChanged(object sender, EventArgs e)
    {
        RepositionHistoryScanDock();
        RefreshHistoryScanDockVisibility();
    }
    /// <summary>
    /// Because this handler is async void, WPF reads e.Cancel as soon as the first await yields.
    /// Cancel must therefore be set synchronously, before any await, or the window would close
    /// mid-shutdown.
    /// </summary>
    private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Second pass: the re-posted Close arrives after the engine has stopped. Placement is
        // saved and Cancel is left false, so the window really closes.
        if (engineStoppedForExit) { SaveWindowPlacement(); return; }
        // Graceful shutdown must stop CDP scanning, polling, WebView2
        // work and owned timers before closing, with a bounded deadline.
        e.Cancel = true;
        // Extra close requests during shutdown stay cancelled and return, so the stop sequence
        // never runs twice at once.
        if (shutdownRequested) return;
        shutdownRequested = true;
        // Stops the window's own activity synchronously, before the first await, so no new work
        // starts while tasks are being drained.
        StopWindowActivity();
        try
        {
            // Gives window-owned tasks up to 2 seconds. After that, shutdown continues to the
            // engine regardless.
            await windowTasks.StopAsync(TimeSpan.FromSeconds(2));
            // Startup owns a separate guarded CreateAsync task. Request a
            // cooperative stop first and let a live CreateAsync finish at most five
            // seconds; cancellation remains the final fallback below.
            if (hiddenEngine is not null)
            {
                // A cooperative stop is requested before waiting, so a startup still in progress
                // can notice it and end early.
                hiddenEngine.RequestStop();
                if (hiddenEngineStartupTask is not null)
                {
                    try
                    {
                        // WaitAsync with a 5-second limit only stops waiting. It does not cancel
                        // the startup task, which is why hiddenEngine.StopAsync still runs
                        // afterwards.
                        await hiddenEngineStartupTask.WaitAsync(TimeSpan.FromSeconds(5));
                    }
                    catch (TimeoutException)
                    {
                        App.Log("SHUTDOWN: startup cancellation timed out; closing guarded WebView2");
                    }
                    // Consuming the awaited task also observes a late
                    // startup exception on the UI synchronization context.
                    catch (OperationCanceledException) { }
                    catch (Exception ex) { App.Log("SHUTDOWN: startup completion: " + ex.GetType().Name); }
                }
                // Runs after the startup wait, whatever its outcome, so the engine is stopped even
                // if its startup timed out or threw.
                await hiddenEngine.StopAsync();
            }
        }
        // Bounded cleanup can hit an unexpected WebView2, registry
        // or native failure. Log that exact class and still complete shutdown in the
        // guaranteed finally path; never swallow the evidence.
        catch (Exception ex) { App.Log("SHUTDOWN: engine cancellation: " + ex.GetType().Name); }
        finally
        {
            // Set in finally so the second Closing pass lets the window close even when stopping
            // failed or threw.
            engineStoppedForExit = true;
            // No deferred Close is posted once the dispatcher has begun shutting down, because the
            // queued call would never run.
            if (!Dispatcher.HasShutdownStarted && !Dispatcher.HasShutdownFinished)
            {
                try
                {
                    // Background priority lets already-queued higher-priority work, such as
                    // pending renders and input, run first. Close() then raises Closing again and
                    // takes the early-return path at the top of this handler.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        // Shutdown could start between queuing and running, so the dispatcher
                        // state is checked again before calling Close.
                        if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished) return;
                        try { Close(); }
                        catch (InvalidOperationException ex) { App.Log("SHUTDOWN: deferred close failed: " + ex.GetType().Name); }
                    }, DispatcherPriority.Background);
                }
                catch (OperationCanceledException) { App.Log("SHUTDOWN: dispatcher closed before deferred close"); }
            }
        }
    }
}
