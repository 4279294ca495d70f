/*
 * Translates English interface strings into one of the supported language codes and formats
 * culture-dependent numbers. Each entry point first passes the requested code through Normalize,
 * so null, empty or unknown codes become "EN" and every table is keyed by the uppercase code. Text
 * walks a fixed chain of tables and returns the English input when none of them matches. TrayText
 * uses a separate pair of aligned arrays for tray labels. The Reward methods rewrite raw reward
 * kinds into the sentence-case keys Text expects, and Culture and Money format through the .NET
 * culture listed for each code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MakerWorldMonitor;

internal static partial class ObdazoLocale
{
    /// <summary>
    /// Each array is read by position in PositionalOverrideLanguages (see TryPositionalOverride), so entry i is shown for
    /// the language at PositionalOverrideLanguages[i]. Reordering or inserting in PositionalOverrideLanguages changes which
    /// text every language receives, and a language past the end of an array gets no entry from it.
    /// </summary>
    internal static readonly System.Collections.Generic.Dictionary<string, string[]> PositionalOverrides = new()
    {
        ["MakerWorld + Creative Queue by Obdazo (v32 AUDIT FIX 42 — independent (non-affiliated) app)"] =
            new[]{ "MakerWorld + Creative Queue by Obdazo (v32 AUDIT FIX 42 — independent (non-affiliated) app)","MakerWorld + Creative Queue by Obdazo (v32 AUDIT FIX 42 — aplikacja niezależna)","MakerWorld + Creative Queue von Obdazo (v32 AUDIT FIX 42 — unabhängige App)","MakerWorld + Creative Queue de Obdazo (v32 AUDIT FIX 42 — application indépendante)","MakerWorld + Creative Queue de Obdazo (v32 AUDIT FIX 42 — aplicación independiente)","MakerWorld + Creative Queue di Obdazo (v32 AUDIT FIX 42 — applicazione indipendente)","MakerWorld + Creative Queue van Obdazo (v32 AUDIT FIX 42 — onafhankelijke app)","MakerWorld + Creative Queue av Obdazo (v32 AUDIT FIX 42 — oberoende app)","MakerWorld + Creative Queue készítette Obdazo (v32 AUDIT FIX 42 — független alkalmazás)","MakerWorld + Creative Queue da Obdazo (v32 AUDIT FIX 42 — aplicativo independente)","MakerWorld + Creative Queue от Obdazo (v32 AUDIT FIX 42 — независимое приложение)","Obdazo 製 MakerWorld + Creative Queue（v32 AUDIT FIX 42 — 独立アプリ）","Obdazo 제작 MakerWorld + Creative Queue (v32 AUDIT FIX 42 — 독립 앱)","Obdazo 制作的 MakerWorld + Creative Queue（v32 AUDIT FIX 42 — 独立应用）","Obdazo 製作的 MakerWorld + Creative Queue（v32 AUDIT FIX 42 — 獨立應用程式）","MakerWorld + Creative Queue od Obdazo (v32 AUDIT FIX 42 — nezávislá aplikace)","MakerWorld + Creative Queue від Obdazo (v32 AUDIT FIX 42 — незалежний застосунок)","MakerWorld + Creative Queue από Obdazo (v32 AUDIT FIX 42 — ανεξάρτητη εφαρμογή)","MakerWorld + Creative Queue de la Obdazo (v32 AUDIT FIX 42 — aplicație independentă)","MakerWorld + Creative Queue โดย Obdazo (v32 AUDIT FIX 42 — แอปอิสระ)","MakerWorld + Creative Queue bởi Obdazo (v32 AUDIT FIX 42 — ứng dụng độc lập)","MakerWorld + Creative Queue karya Obdazo (v32 AUDIT FIX 42 — aplikasi independen)","MakerWorld + Creative Queue by Obdazo (v32 AUDIT FIX 42 — independent (non-affiliated) app)" },
        ["Obdazo quick buttons reappear when a queue opens it"] = new[]{ "Obdazo quick buttons reappear when a queue opens it","Przyciski Obdazo są przywracane, gdy kolejka je otwiera","Obdazo-Schaltflächen erscheinen wieder, wenn eine Warteschlange sie öffnet","Les boutons Obdazo réapparaissent quand une file les ouvre","Los botones Obdazo reaparecen cuando una cola los abre","I pulsanti Obdazo riappaiono quando una coda li attiva","Obdazo-knoppen verschijnen opnieuw wanneer een wachtrij ze opent","Obdazo-knapparna visas igen när en kö öppnar dem","A Obdazo gombok visszatérnek, amikor egy sor megnyitja őket","Os botões Obdazo reaparecem quando uma fila os abre","Кнопки Obdazo возвращаются, когда очередь их открывает","Obdazo のボタンはキューが開くと再表示されます","Obdazo 버튼은 대기열이 열 때 다시 표시됩니다","Obdazo 按钮会在队列打开时重新出现","Obdazo 按鈕會在佇列開啟時重新出現","Tlačítka Obdazo se znovu zobrazí, když fronta otevře","Кнопки Obdazo повертаються, коли черга їх відкриває","Τα κουμπιά Obdazo επανεμφανίζονται όταν μια ουρά τα ανοίγει","Butoanele Obdazo reapar când o coadă le deschide","ปุ่ม Obdazo จะกลับมาแสดงเมื่อคิวเปิดขึ้น","Nút Obdazo sẽ hiện lại khi hàng đợi mở chúng","Tombol Obdazo muncul kembali saat antrean membukanya" },
    };

    /// <summary>
    /// Holds the same 23 codes as Supported but in a different order, with EN first. The position
    /// of a code here is the column it reads in every PositionalOverrides array. ES sits at index
    /// 4, so it receives the fifth string of each array. TR sits at index 22 and needs a 23-element
    /// array. The second array has 22 entries, so TR finds nothing there and Text continues down
    /// its chain.
    /// </summary>
    private static readonly string[] PositionalOverrideLanguages = { "EN","PL","DE","FR","ES","IT","NL","SV","HU","PT-BR","RU","JA","KO","ZH-CN","ZH-TW","CS","UK","EL","RO","TH","VI","ID","TR" };

    /// <summary>
    /// Code is the key for every other table here and is always uppercase, for example "PT-BR" and
    /// "ZH-TW". Culture is what Culture() and Money() format with. PositionalOverrides is indexed by
    /// PositionalOverrideLanguages, not by the order of these rows.
    /// </summary>
    internal static readonly (string Code, string Native, string Culture)[] Supported = new[]
    {
        ("CS","Čeština","cs-CZ"),("DE","Deutsch","de-DE"),("EN","English","en-GB"),("ES","Español","es-ES"),
        ("FR","Français","fr-FR"),("HU","Magyar","hu-HU"),("ID","Bahasa Indonesia","id-ID"),("IT","Italiano","it-IT"),("JA","日本語","ja-JP"),
        ("KO","한국어","ko-KR"),("NL","Nederlands","nl-NL"),("PL","Polski","pl-PL"),("PT-BR","Português (Brasil)","pt-BR"),
        ("RO","Română","ro-RO"),("RU","Русский","ru-RU"),("SV","Svenska","sv-SE"),("TH","ไทย","th-TH"),
        ("TR","Türkçe","tr-TR"),("EL","Ελληνικά","el-GR"),("UK","Українська","uk-UA"),
        ("VI","Tiếng Việt","vi-VN"),("ZH-CN","简体中文","zh-CN"),("ZH-TW","繁體中文","zh-TW"),
    };
    /// <summary>
    /// Keys are English source texts. Text looks each one up exactly first, then as the uppercase
    /// form of the requested text. DE and PL return early in Text with a non-empty german or
    /// polish argument, so these two maps are read only when the caller passes none.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Dictionary = new()
    {
        ["DE"] = new()
        {
            ["WebView2 Runtime is missing"] = "WebView2-Runtime fehlt", ["Install Microsoft WebView2 Runtime"] = "Microsoft WebView2 Runtime installieren",
            ["Open MakerWorld manually"] = "MakerWorld manuell öffnen", ["Remove the creator (alphanumeric UID or @handle)"] = "Ersteller entfernen (alphanumerische UID oder @Name)",
            ["So the right account stays active while untracking"] = "So bleibt das richtige Konto aktiv, während du entfolgst",
            ["Your profile to untrack (UID or @username)"] = "Dein Profil zum Entfolgen (UID oder @Name)", ["Your profile"] = "Dein Profil",
            ["Add any creator (alphanumeric UID or @handle)…"] = "Ersteller hinzufügen (alphanumerische UID oder @Name)…", ["Up next"] = "Als Nächstes",
            ["Window size copied:"] = "Fenstergröße kopiert:", ["Copied as your in-game font size"] = "Als deine Spielschriftgröße kopiert", ["In game (64 px per block)"] = "Im Spiel (64 px pro Block)",
            ["Untrack"] = "Entfolgen", ["Add creator"] = "Ersteller hinzufügen", ["Just to be safe"] = "Zur Sicherheit",
            ["Copy install id"] = "Installations-ID kopieren", ["Open report form"] = "Meldeformular öffnen", ["New reports"] = "Neue Meldungen",
            ["Submitted reports"] = "Eingereichte Meldungen", ["Requests to follow"] = "Anfragen zum Folgen", ["Follow requests"] = "Follow-Anfragen",
            ["Import Seeed model IDs"] = "Seeed-Modell-IDs importieren", ["Search the full MakerWorld catalogue"] = "Gesamten MakerWorld-Katalog durchsuchen",
            ["Open model, not only author"] = "Modell öffnen, nicht nur den Ersteller", ["CHEST LOCATION"] = "TRUHENPOSITION", ["CLAIM KEY"] = "ANFORDERUNGSSCHLÜSSEL",
            ["Details (English)"] = "Details (englisch)", ["Claimed reward"] = "Belohnung angefordert", ["MakerWorld reward"] = "MakerWorld-Belohnung",
            ["Reward"] = "Belohnung", ["Print reward"] = "Druckbelohnung", ["Model reward"] = "Modellbelohnung", ["Daily profile reward"] = "Tägliche Profilbelohnung",
            ["Update failed. Check internet, then copy the install id."] = "Update fehlgeschlagen. Prüfe das Internet und kopiere die Installations-ID.",
            ["Could not create local session"] = "Lokale Sitzung konnte nicht erstellt werden", ["Loaded:"] = "Geladen:", ["Sent in bulk"] = "Massenhaft gesendet",
            ["Removed from visible list only:"] = "Nur aus der sichtbaren Liste entfernt:",
            ["{0}:\nwarnings that status checks did not finish.\n\nIgnore these warnings and continue?\n\nDetails:\n{1}"] = "{0}:\nWarnungen, dass Statusprüfungen nicht abgeschlossen wurden.\n\nDiese Warnungen ignorieren und fortfahren?\n\nDetails:\n{1}",
        },
        ["PL"] = new()
        {
            ["WebView2 Runtime is missing"] = "Brak WebView2 Runtime",
            ["Install Microsoft WebView2 Runtime"] = "Zainstaluj Microsoft WebView2 Runtime",
            ["Open MakerWorld manually"] = "Otwórz MakerWorld ręcznie",
            ["Remove the creator (alphanumeric UID or @handle)"] = "Usuń twórcę (alfanumeryczny UID lub @handle)",
            ["So the right account stays active while untracking"] = "Aby podczas rezygnacji pozostało aktywne właściwe konto",
            ["Your profile to untrack (UID or @username)"] = "Twój profil do rezygnacji (UID lub @nazwa)",
            ["Your profile"] = "Twój profil",
            ["Add any creator (alphanumeric UID or @handle)…"] = "Dodaj twórcę (alfanumeryczny UID lub @handle)…",
            ["Up next"] = "Dalej",
            ["Window size copied:"] = "Skopiowano rozmiar okna:",
            ["Copied as your in-game font size"] = "Skopiowano jako rozmiar czcionki w grze",
            ["In game (64 px per block)"] = "W grze (64 px na blok)",
            ["Untrack"] = "Zaprzestań śledzenia",
            ["Add creator"] = "Dodaj twórcę",
            ["Just to be safe"] = "Dla pewności",
            ["Copy install id"] = "Kopiuj ID instalacji",
            ["Open report form"] = "Otwórz formularz zgłoszenia",
            ["New reports"] = "Nowe zgłoszenia",
            ["Submitted reports"] = "Przesłane zgłoszenia",
            ["Requests to follow"] = "Prośby o obserwowanie",
            ["Follow requests"] = "Prośby o obserwowanie",
            ["Import Seeed model IDs"] = "Importuj ID modeli Seeed",
            ["Search the full MakerWorld catalogue"] = "Przeszukaj pełny katalog MakerWorld",
            ["Open model, not only author"] = "Otwórz model, nie tylko autora",
            ["Claimed reward"] = "Odebrano nagrodę",
            ["Boosts"] = "Wzmocnienia",
            ["Boost"] = "Wzmocnienie",
            ["MakerWorld reward"] = "Nagroda MakerWorld",
            ["Reward"] = "Nagroda",
            ["Print reward"] = "Nagroda za druk",
            ["Model reward"] = "Nagroda za model",
            ["Daily profile reward"] = "Codzienna nagroda profilowa",
            ["Reward summary"] = "Podsumowanie nagród",
            ["While you were away"] = "Podczas Twojej nieobecności",
            ["Update failed. Check internet, then copy the install id."] = "Aktualizacja nie powiodła się. Sprawdź połączenie z internetem i skopiuj ID instalacji.",
            ["Checking for update…"] = "Sprawdzanie aktualizacji…",
            ["Could not create local session"] = "Nie można utworzyć lokalnej sesji",
            ["Loaded:"] = "Wczytano:",
            ["Sent in bulk"] = "Wysłano zbiorczo",
            ["Removed from visible list only:"] = "Usunięto tylko z widocznej listy:",
            ["{0}:\nwarnings that status checks did not finish.\n\nIgnore these warnings and continue?\n\nDetails:\n{1}"] = "{0}:\nostrzeżenia, że kontrole statusu nie zostały ukończone.\n\nIgnorować te ostrzeżenia i kontynuować?\n\nSzczegóły:\n{1}",
        },
    };

    /// <summary>
    /// Holds the twelve tray labels in a fixed order. The index of a label here is the column
    /// TrayText reads in each TrayTranslations array, matched with Array.IndexOf, which compares
    /// exactly and is case-sensitive. To add a label, append it here and append its translation at
    /// the same index in every language array. A language whose array is shorter gets the English
    /// label back.
    /// </summary>
    private static readonly string[] TrayEnglish = new[]
    {
        "Fixed", "Show App", "Show Creative Queue", "Hide Creative Queue", "Exit", "Queue state",
        "Click Show Creative Queue to open the full pill editor.", "Editable MakerWorld + Creative Queue alternative by Obdazo.",
        "Opens the editable MakerWorld workspace.", "Opens the small calendar and quick-action pill.", "Collapse",
        "Ends this MakerWorld + Creative Queue session."
    };

    /// <summary>
    /// Each array has twelve entries aligned with TrayEnglish by index. There is no EN row, so for
    /// English the TryGetValue in TrayText misses and the label comes back unchanged. For example,
    /// TrayText("de", "Exit") normalizes to "DE", finds "Exit" at index 4, and returns "Beenden".
    /// Codes without a row here also get English tray text.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string[]> TrayTranslations = new()
    {
        ["CS"] = new[] { "Pevné", "Zobrazit aplikaci", "Ukázat Creative Queue", "Skrýt Creative Queue", "Ukončit", "Stav fronty", "Klikněte na Ukázat Creative Queue pro plný editor.", "Upravitelná alternativa MakerWorld + Creative Queue od Obdazo.", "Otevře upravitelný prostor MakerWorld.", "Otevře malý kalendář a rychlou lištu.", "Sbalit", "Ukončí tuto relaci MakerWorld + Creative Queue." },
        ["DE"] = new[] { "Fixiert", "App anzeigen", "Creative Queue anzeigen", "Creative Queue ausblenden", "Beenden", "Queue-Status", "Klicke auf Creative Queue anzeigen für den vollständigen Editor.", "Bearbeitbare MakerWorld + Creative Queue-Alternative von Obdazo.", "Öffnet den bearbeitbaren MakerWorld-Arbeitsbereich.", "Öffnet den kleinen Kalender und die schnelle Aktionsleiste.", "Einklappen", "Beendet diese MakerWorld + Creative Queue-Sitzung." },
        ["EL"] = new[] { "Καρφιτσωμένο", "Εμφάνιση εφαρμογής", "Εμφάνιση Creative Queue", "Απόκρυψη Creative Queue", "Έξοδος", "Κατάσταση ουράς", "Κάντε κλικ στο Εμφάνιση Creative Queue για το πλήρες πρόγραμμα επεξεργασίας.", "Επεξεργάσιμη εναλλακτική MakerWorld + Creative Queue από την Obdazo.", "Ανοίγει τον επεξεργάσιμο χώρο MakerWorld.", "Ανοίγει το μικρό ημερολόγιο και την γρήγορη γραμμή ενεργειών.", "Συμπτύξη", "Τερματίζει αυτή τη συνεδρία MakerWorld + Creative Queue." },
        ["ES"] = new[] { "Fijado", "Mostrar app", "Mostrar Creative Queue", "Ocultar Creative Queue", "Salir", "Cola", "Clic en Mostrar Creative Queue para abrir el editor completo.", "Alternativa editable de MakerWorld + Creative Queue de Obdazo.", "Abre el espacio de trabajo editable de MakerWorld.", "Abre el calendario compacto y la barra rápida.", "Contraer", "Cierra esta sesión de MakerWorld + Creative Queue." },
        ["FR"] = new[] { "Épinglé", "Afficher l'app", "Afficher Creative Queue", "Masquer Creative Queue", "Quitter", "État de la file", "Cliquez sur Afficher Creative Queue pour ouvrir l'éditeur complet.", "Alternative modifiable MakerWorld + Creative Queue par Obdazo.", "Ouvre l'espace MakerWorld modifiable.", "Ouvre le petit calendrier et la barre d'actions rapides.", "Réduire", "Termine cette session MakerWorld + Creative Queue." },
        ["HU"] = new[] { "Rögzítve", "App megjelenítése", "Creative Queue megjelenítése", "Creative Queue elrejtése", "Kilépés", "Sor állapota", "Kattintson a Creative Queue megjelenítésére a teljes szerkesztőhöz.", "Szerkeszthető MakerWorld + Creative Queue alternatíva Obdazo-tól.", "Megnyitja a szerkeszthető MakerWorld térképet.", "Megnyitja a kis naptárat és a gyors műveletsávot.", "Összecsukás", "Befejezi ezt a MakerWorld + Creative Queue munkamenetet." },
        ["ID"] = new[] { "Disematkan", "Tampilkan app", "Tampilkan Creative Queue", "Sembunyikan Creative Queue", "Keluar", "Status antrean", "Klik Tampilkan Creative Queue untuk membuka editor lengkap.", "Alternatif MakerWorld + Creative Queue yang dapat diedit oleh Obdazo.", "Membuka ruang kerja MakerWorld yang dapat diedit.", "Membuka kalender kecil dan pita tindakan cepat.", "Ciutkan", "Mengakhiri sesi MakerWorld + Creative Queue ini." },
        ["IT"] = new[] { "Fissato", "Mostra app", "Mostra Creative Queue", "Nascondi Creative Queue", "Esci", "Stato della coda", "Clicca su Mostra Creative Queue per aprire l'editor completo.", "Alternativa modificabile a MakerWorld + Creative Queue by Obdazo.", "Apre lo spazio MakerWorld modificabile.", "Apre il piccolo calendario e la barra delle azioni rapide.", "Comprimi", "Termina questa sessione MakerWorld + Creative Queue." },
        ["JA"] = new[] { "固定済み", "アプリを表示", "Creative Queue を表示", "Creative Queue を非表示", "終了", "キュー状態", "クリックして Creative Queue を表示。", "Obdazo による編集可能な MakerWorld + Creative Queue 代替。", "編集可能な MakerWorld 作業領域を開きます。", "小さなカレンダーとクイック操作バーを開きます。", "折りたたむ", "この MakerWorld + Creative Queue セッションを終了します。" },
        ["KO"] = new[] { "고정됨", "앱 표시", "Creative Queue 보기", "Creative Queue 숨기기", "종료", "대기열 상태", "Creative Queue 보기를 누르면 전체 편집기가 열립니다.", "Glimzo의 편집 가능한 MakerWorld + Creative Queue 대안입니다.", "편집 가능한 MakerWorld 작업 공간을 엽니다.", "작은 달력과 빠른 작업 막대를 엽니다.", "접기", "이 MakerWorld + Creative Queue 세션을 종료합니다." },
        ["NL"] = new[] { "Vastgezet", "Toon app", "Toon Creative Queue", "Verberg Creative Queue", "Afsluiten", "Wachtrijstatus", "Klik op Toon Creative Queue voor de volledige editor.", "Bewerkbaar MakerWorld + Creative Queue-alternatief van Obdazo.", "Opent de bewerkbare MakerWorld-werkruimte.", "Opent de kleine kalender en snelle actiebalk.", "Samenvouwen", "Beëindigt deze MakerWorld + Creative Queue-sessie." },
        ["PL"] = new[] { "Przypięty", "Pokaż aplikację", "Pokaż Creative Queue", "Ukryj Creative Queue", "Zakończ", "Stan kolejki", "Kliknij Pokaż Creative Queue, aby otworzyć pełny edytor.", "Edytowalna alternatywa MakerWorld + Creative Queue od Obdazo.", "Otwiera edytowalną przestrzeń MakerWorld.", "Otwiera mały kalendarz i pasek szybkich akcji.", "Zwiń", "Kończy tę sesję MakerWorld + Creative Queue." },
        ["PT-BR"] = new[] { "Fixado", "Mostrar app", "Mostrar Creative Queue", "Ocultar Creative Queue", "Sair", "Estado da fila", "Clique em Mostrar Creative Queue para abrir o editor completo.", "Alternativa editável do MakerWorld + Creative Queue por Obdazo.", "Abre o espaço editável do MakerWorld.", "Abre o calendário compacto e a barra de ações rápidas.", "Recolher", "Encerra esta sessão MakerWorld + Creative Queue." },
        ["RO"] = new[] { "Fixat", "Arată aplicația", "Arată Creative Queue", "Ascunde Creative Queue", "Ieșire", "Stare coadă", "Faceți clic pe Arată Creative Queue pentru editorul complet.", "Alternativă MakerWorld + Creative Queue editabilă de Obdazo.", "Deschide spațiul editabil MakerWorld.", "Deschide calendarul mic și banda de acțiuni rapide.", "Restrânge", "Încheie această sesiune MakerWorld + Creative Queue." },
        ["RU"] = new[] { "Закреплено", "Показать приложение", "Показать Creative Queue", "Скрыть Creative Queue", "Выход", "Состояние очереди", "Нажмите «Показать Creative Queue» для полного редактора.", "Редактируемая альтернатива MakerWorld + Creative Queue от Obdazo.", "Открывает редактируемое пространство MakerWorld.", "Открывает маленький календарь и панель быстрых действий.", "Свернуть", "Завершает этот сеанс MakerWorld + Creative Queue." },
        ["SV"] = new[] { "Fastgjord", "Visa app", "Visa Creative Queue", "Dölj Creative Queue", "Avsluta", "Köstatus", "Klicka på Visa Creative Queue för den fullständiga redigeraren.", "Redigerbart MakerWorld + Creative Queue-alternativ från Obdazo.", "Öppnar den redigerbara MakerWorld-arbetsytan.", "Öppnar den lilla kalendern och snabbåtgärdsraden.", "Fäll ihop", "Avslutar denna MakerWorld + Creative Queue-session." },
        ["TH"] = new[] { "ปักหมุด", "แสดงแอป", "แสดง Creative Queue", "ซ่อน Creative Queue", "ออก", "สถานะคิว", "คลิกแสดง Creative Queue เพื่อเปิดตัวแก้ไขเต็มรูปแบบ", "ทางเลือก MakerWorld + Creative Queue ที่แก้ไขได้โดย Obdazo", "เปิดพื้นที่ทำงาน MakerWorld ที่แก้ไขได้", "เปิดปฏิทินขนาดเล็กและแถบทำงานด่วน", "ยุบ", "สิ้นสุดเซสชัน MakerWorld + Creative Queue นี้" },
        ["TR"] = new[] { "Sabit", "Uygulamayı göster", "Creative Queue'yu göster", "Creative Queue'yu gizle", "Çıkış", "Kuyruk durumu", "Tam düzenleyiciyi açmak için Creative Queue'yu göster düğmesine tıklayın.", "Obdazo'nun düzenlenebilir MakerWorld + Creative Queue alternatifi.", "Düzenlenebilir MakerWorld çalışma alanını açar.", "Küçük takvimi ve hızlı eylem şeridini açar.", "Daralt", "Bu MakerWorld + Creative Queue oturumunu sonlandırır." },
        ["UK"] = new[] { "Закріплено", "Показати застосунок", "Показати Creative Queue", "Сховати Creative Queue", "Вийти", "Стан черги", "Натисніть «Показати Creative Queue», щоб відкрити повний редактор.", "Редагований альтернативний MakerWorld + Creative Queue від Obdazo.", "Відкриває редагований простір MakerWorld.", "Відкриває маленький календар і панель швидких дій.", "Згорнути", "Завершує цей сеанс MakerWorld + Creative Queue." },
        ["VI"] = new[] { "Đã ghim", "Hiện ứng dụng", "Hiện Creative Queue", "Ẩn Creative Queue", "Thoát", "Trạng thái hàng đợi", "Nhấn Hiện Creative Queue để mở trình chỉnh sửa đầy đủ.", "Giải pháp thay thế MakerWorld + Creative Queue có thể chỉnh sửa của Obdazo.", "Mở không gian MakerWorld có thể chỉnh sửa.", "Mở lịch nhỏ và thanh tác vụ nhanh.", "Thu gọn", "Kết thúc phiên MakerWorld + Creative Queue này." },
        ["ZH-CN"] = new[] { "已固定", "显示应用", "显示 Creative Queue", "隐藏 Creative Queue", "退出", "队列状态", "点击“显示 Creative Queue”打开完整编辑器。", "Obdazo 提供的可编辑 MakerWorld + Creative Queue 替代应用。", "打开可编辑的 MakerWorld 工作区。", "打开小日历和快捷操作栏。", "折叠", "结束此 MakerWorld + Creative Queue 会话。" },
        ["ZH-TW"] = new[] { "已固定", "顯示應用程式", "顯示 Creative Queue", "隱藏 Creative Queue", "結束", "佇列狀態", "選取「顯示 Creative Queue」以開啟完整編輯器。", "Obdazo 提供的可編輯 MakerWorld + Creative Queue 替代應用程式。", "開啟可編輯的 MakerWorld 工作區。", "開啟小型行事曆與快速操作列。", "收合", "結束這個 MakerWorld + Creative Queue 工作階段。" },
    };

    /// <summary>
    /// Text reads this map after PreferredTranslations and before Dictionary, so an entry here wins over
    /// the same key in Dictionary for the same language. A second, uppercase lookup happens only as
    /// the last step before the English fallback.
    /// </summary>
    internal static readonly Dictionary<string, Dictionary<string, string>> Supplement = new()
    {
        ["ZH-CN"] = new()
        {
            ["Identity"] = "身份", ["STATUS: Startable — MakerWorld list spoof verified"] = "状态：可启动 — 已验证 MakerWorld 列表伪装",
            ["2) Sign in to MakerWorld"] = "2）登录 MakerWorld", ["Search models"] = "搜索模型", ["Enter search text."] = "请输入搜索文字。",
            ["Idle — local AI not running."] = "空闲 — 本地 AI 未运行。", ["USD/creator was detected and queued. Thank you for your support."] = "已检测到美元/创作者支持并进入队列。感谢你的支持。",
        },
        ["ZH-TW"] = new()
        {
            ["Identity"] = "身分", ["STATUS: Startable — MakerWorld list spoof verified"] = "狀態：可啟動 — 已驗證 MakerWorld 列表偽裝",
            ["2) Sign in to MakerWorld"] = "2）登入 MakerWorld", ["Search models"] = "搜尋模型", ["Enter search text."] = "請輸入搜尋文字。",
            ["Idle — local AI not running."] = "閒置 — 本機 AI 未執行。", ["USD/creator was detected and queued. Thank you for your support."] = "已偵測到美元/創作者支持並加入佇列。感謝你的支持。",
        },
        ["RU"] = new() { ["Identity"] = "Профиль", ["2) Sign in to MakerWorld"] = "2) Войти в MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Поддержка USD/создателя была обнаружена и поставлена в очередь. Спасибо за поддержку.", ["Idle — local AI not running."] = "Ожидание — локальный ИИ не запущен." },
        ["JA"] = new() { ["2) Sign in to MakerWorld"] = "2) MakerWorld にサインイン", ["USD/creator was detected and queued. Thank you for your support."] = "USD/クリエイター支援を検出して待機に追加しました。ご支援ありがとうございます。", ["Idle — local AI not running."] = "待機中 — ローカル AI は実行されていません。" },
        ["KO"] = new() { ["2) Sign in to MakerWorld"] = "2) MakerWorld 로그인", ["USD/creator was detected and queued. Thank you for your support."] = "USD/크리에이터 지원이 감지되어 대기열에 추가되었습니다. 후원해 주셔서 감사합니다.", ["Idle — local AI not running."] = "대기 중 — 로컬 AI가 실행되지 않았습니다." },
        ["FR"] = new() { ["2) Sign in to MakerWorld"] = "2) Se connecter à MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Le soutien USD/créateur a été détecté et mis en file. Merci pour votre soutien.", ["Idle — local AI not running."] = "Inactif — l’IA locale n’est pas en cours d’exécution." },
        ["ES"] = new() { ["2) Sign in to MakerWorld"] = "2) Iniciar sesión en MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Se detectó apoyo USD/creador y se puso en cola. Gracias por apoyar.", ["Idle — local AI not running."] = "Inactivo: la IA local no está en ejecución." },
        ["DE"] = new() { ["2) Sign in to MakerWorld"] = "2) Bei MakerWorld anmelden", ["USD/creator was detected and queued. Thank you for your support."] = "USD/Ersteller-Unterstützung erkannt und zur Warteschlange hinzugefügt. Danke für deine Unterstützung.", ["Idle — local AI not running."] = "Leerlauf — lokale KI läuft nicht." },
        ["PT-BR"] = new() { ["2) Sign in to MakerWorld"] = "2) Entrar no MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Apoio em USD/criador foi detectado e enfileirado. Obrigado pelo apoio.", ["Idle — local AI not running."] = "Ocioso — a IA local não está em execução." },
        ["IT"] = new() { ["2) Sign in to MakerWorld"] = "2) Accedi a MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Supporto USD/creatore rilevato e inserito in coda. Grazie per il sostegno.", ["Idle — local AI not running."] = "Inattivo — l’IA locale non è in esecuzione." },
        ["NL"] = new() { ["2) Sign in to MakerWorld"] = "2) Inloggen bij MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "USD/maker-ondersteuning gedetecteerd en in wachtrij gezet. Dank voor je steun.", ["Idle — local AI not running."] = "Inactief — lokale AI draait niet." },
        ["SV"] = new() { ["2) Sign in to MakerWorld"] = "2) Logga in på MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "USD/skapar-stöd har upptäckts och köats. Tack för ditt stöd.", ["Idle — local AI not running."] = "Inaktiv — lokal AI körs inte." },
        ["TR"] = new() { ["2) Sign in to MakerWorld"] = "2) MakerWorld'e giriş yap", ["USD/creator was detected and queued. Thank you for your support."] = "USD/üretici desteği algılandı ve sıraya alındı. Desteğin için teşekkürler.", ["Idle — local AI not running."] = "Boşta — yerel yapay zeka çalışmıyor." },
        ["PL"] = new() { ["2) Sign in to MakerWorld"] = "2) Zaloguj się do MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Wykryto wsparcie USD/twórcy i dodano je do kolejki. Dziękujemy za wsparcie.", ["Idle — local AI not running."] = "Bezczynne — lokalna AI nie jest uruchomiona." },
        ["RO"] = new() { ["2) Sign in to MakerWorld"] = "2) Autentifică-te la MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Suportul USD/creator a fost detectat și pus în coadă. Mulțumim pentru sprijin.", ["Idle — local AI not running."] = "Inactiv — AI local nu rulează." },
        ["CS"] = new() { ["2) Sign in to MakerWorld"] = "2) Přihlásit se do MakerWorld", ["USD/creator was detected and queued. Thank you for your support."] = "Podpora USD/tvůrce byla zjištěna a zařazena do fronty. Děkujeme za podporu.", ["Idle — local AI not running."] = "Nečinné — místní AI neběží." },
        ["HU"] = new() { ["2) Sign in to MakerWorld"] = "2) Jelentkezz be a MakerWorld-be", ["USD/creator was detected and queued. Thank you for your support."] = "USD/készítő támogatást észleltem és sorba raktam. Köszönjük a támogatást.", ["Idle — local AI not running."] = "Üresjárat — a helyi AI nem fut." },
        ["FR"] = new()
        {
            ["Alarm 1 started 30 minutes before"] = "L’alarme 1 avec les 30 minutes d’avance a démarré",
            ["Alarm 2 started 3 minutes trigger"] = "L’alarme 2 s’est déclenchée 3 minutes avant",
            ["Creator"] = "Créateur",
        },
        ["NL"] = new()
        {
            ["Alarm 1 started 30 minutes before"] = "Alarm 1 met 30 minuten vooruit gestart",
            ["Alarm 2 started 3 minutes trigger"] = "Alarm 2 activeerde 3 minuten van tevoren",
            ["Creator"] = "Maker",
        },
        ["SV"] = new()
        {
            ["Alarm 1 started 30 minutes before"] = "Larm 1 med 30 minuters förhandsvarning startade",
            ["Alarm 2 started 3 minutes trigger"] = "Larm 2 aktiverades 3 minuter i förväg",
            ["Creator"] = "Skapare",
        },
    };

    /// <summary>
    /// Only ten languages have a notice. For every other code, including EN and any unknown code
    /// that Normalize turns into EN, PrivacyNotice returns null, so callers must handle a missing
    /// notice. The keys are the same ten codes that RewardTextOverrides lists.
    /// </summary>
    private static readonly Dictionary<string, string> PrivacyNotices = new()
    {
        ["DE"] = "Datenschutz: Hinweise werden nur an Obdazo und Cloudflare gesendet.",
        ["ES"] = "Privacidad: los avisos van a Obdazo y Cloudflare.",
        ["FR"] = "Confidentialité : les notifications passent par Obdazo et Cloudflare.",
        ["IT"] = "Privacy: gli avvisi passano da Obdazo e Cloudflare.",
        ["NL"] = "Privacy: meldingen gaan via Obdazo en Cloudflare.",
        ["PL"] = "Prywatność: powiadomienia są wysyłane przez Obdazo i Cloudflare.",
        ["PT-BR"] = "Privacidade: os avisos usam Obdazo e Cloudflare.",
        ["RU"] = "Конфиденциальность: уведомления передаются через сервисы Obdazo и Cloudflare.",
        ["SV"] = "Integritet: pushmeddelanden går via Obdazo och Cloudflare.",
        ["ZH-CN"] = "隐私：推送通知仅通过 Obdazo 与 Cloudflare 服务传送。",
    };
    /// <summary>
    /// Per-language override maps that Text checks right after PositionalOverrides and before the DE, PL and
    /// EN early returns. Any key placed here wins over the caller-supplied german and polish texts.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> RewardTextOverrides = new()
    {
        ["DE"] = new Dictionary<string, string>(), ["ES"] = new Dictionary<string, string>(), ["FR"] = new Dictionary<string, string>(), ["IT"] = new Dictionary<string, string>(), ["NL"] = new Dictionary<string, string>(), ["PL"] = new Dictionary<string, string>(), ["PT-BR"] = new Dictionary<string, string>(), ["RU"] = new Dictionary<string, string>(), ["SV"] = new Dictionary<string, string>(), ["ZH-CN"] = new Dictionary<string, string>(),
    };
    /// <summary>
    /// This is the first table Text reads after the EN, DE and PL early returns, and it uses exact
    /// keys only. An entry that maps a word to itself, such as "Boosts" to "Boosts" for FR, still
    /// stops the search. That keeps the English spelling from being replaced by a later table.
    /// </summary>
    internal static readonly Dictionary<string, Dictionary<string, string>> PreferredTranslations = new()
    {
        ["FR"] = new() { ["Creator"] = "Créateur", ["Boosts"] = "Boosts", ["Boost"] = "Boost" },
        ["NL"] = new() { ["Creator"] = "Maker", ["Boosts"] = "Boosts", ["Boost"] = "Boost" },
        ["SV"] = new() { ["Creator"] = "Skapare", ["Boosts"] = "Boosts", ["Boost"] = "Boost" },
        ["ZH-CN"] = new() { ["Creator"] = "创作者", ["Boosts"] = "加成", ["Boost"] = "加成" },
    };
    /// <summary>
    /// The code is compared ordinally and case-sensitively against PositionalOverrideLanguages, so callers pass a
    /// normalized uppercase code. On a miss, text is set to an empty string and false is returned.
    /// </summary>
    private static bool TryPositionalOverride(string code, string key, out string text)
    { int i = Array.IndexOf(PositionalOverrideLanguages, code); if (i >= 0 && PositionalOverrides.TryGetValue(key, out var values) && i < values.Length) { text = values[i]; return true; } text=""; return false; }
    /// <summary>
    /// Compares ordinally and ignores case, so "zh-tw" and "ZH-TW" both match. A null code matches
    /// no row and gives false, because String.Equals with a null argument is false for any non-null
    /// code.
    /// </summary>
    internal static bool IsSupported(string? code) => Supported.Any(s => string.Equals(s.Code, code, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Uppercases with the invariant culture, so "pt-br" becomes "PT-BR" whatever the current UI
    /// culture's casing rules are. A bare "pt" is not a row and becomes "EN", as do null and the
    /// empty string. The result is always a code that appears in Supported.
    /// </summary>
    internal static string Normalize(string? code) => IsSupported(code) ? code!.ToUpperInvariant() : "EN";
    /// <summary>
    /// Looks up the row for the normalized code and returns its culture. EN maps to "en-GB", so
    /// English dates and numbers follow British conventions. CultureInfo.GetCultureInfo returns a
    /// cached read-only instance, which is why Money clones its NumberFormat before changing it.
    /// </summary>
    internal static System.Globalization.CultureInfo Culture(string? code)
    { var value = Normalize(code); foreach (var s in Supported) if (s.Code == value) return System.Globalization.CultureInfo.GetCultureInfo(s.Culture); return System.Globalization.CultureInfo.GetCultureInfo("en-GB"); }
    /// <summary>
    /// Lookup order: PositionalOverrides, RewardTextOverrides, then an early return for EN and for DE and PL
    /// with a caller text, then
    /// PreferredTranslations, Supplement, Dictionary (exact key, then uppercase key), Supplement (uppercase
    /// key), and finally the English text. The first hit wins.
    /// </summary>
    internal static string Text(string language,string english,string german="",string polish="")
    { var l=Normalize(language);
      // Positional overrides are checked for every language, EN included, and before the caller's
      // german or polish argument. Text("pl", key) for a key with an array returns index 1 of that
      // array. The key must match the English text exactly.
      if (TryPositionalOverride(l,english,out var locked)) return locked;
      // Uses the exact English text as the key, with no uppercase retry. A hit here returns before
      // the caller's german or polish text is considered.
      if (RewardTextOverrides.TryGetValue(l, out var rewardPack) && rewardPack.TryGetValue(english, out var pack)) return pack;
      // DE and PL stop here with the caller's german or polish text; an empty one searches the
      // tables below. EN stops here.
      if(l=="DE"&&german.Length>0)return german; if(l=="PL"&&polish.Length>0)return polish; if(l=="EN")return english;
      // Exact key only, and reached only for non-EN languages that were not stopped by the DE or
      // PL early return.
      if (PreferredTranslations.TryGetValue(l, out var additional) && additional.TryGetValue(english, out var extra))
        return extra;
      // Supplement with the exact key comes before Dictionary, so for DE and PL an entry here
      // hides the same key in Dictionary. "2) Sign in to MakerWorld" is an example of such a key.
      if (Supplement.TryGetValue(l, out var supplement) && supplement.TryGetValue(english, out var extended))
        return extended;
      // Only DE and PL have maps here. Those languages reach this point only when the caller
      // passed an empty german or polish string.
      if(Dictionary.TryGetValue(l,out var map))
      {
        // Exact, case-sensitive match against the English source text as stored.
        if(map.TryGetValue(english,out string?found))return found;
        // Tolerate expanded UPPERCASE labels (e.g. BOOSTS, MAKERWORLD REWARD).
        string upper = english.ToUpperInvariant();
        // Example: Text("de", "Chest location") misses the exact lookup. Uppercased it becomes
        // "CHEST LOCATION", which is stored and returns "TRUHENPOSITION". Only keys stored fully
        // uppercase benefit from this retry. An uppercase input like "REWARD" does not match the
        // sentence-case key "Reward".
        if(map.TryGetValue(upper,out found))return found;
      }
      // Runs for every language that has a Supplement map, whether or not it has a Dictionary map.
      // It can match only a key that is stored in uppercase form.
      if (Supplement.TryGetValue(l, out var upperSupplement) && upperSupplement.TryGetValue(english.ToUpperInvariant(), out var uppercase))
        return uppercase;
      // A missing translation is silent: the caller gets the English text back, not an exception
      // or an empty string.
      return english; }
    /// <summary>
    /// PositionalOverrides overrides first. After that the label must match a TrayEnglish entry exactly,
    /// including case and punctuation. Any miss, or an index beyond the language's array, returns
    /// the English text.
    /// </summary>
    internal static string TrayText(string language, string english)
    { var l=Normalize(language); if(TryPositionalOverride(l,english,out var s))return s; if(!TrayTranslations.TryGetValue(l,out var values))return english; int i=Array.IndexOf(TrayEnglish,english); return i>=0 && i<values.Length ? values[i] : english; }
    /// <summary>
    /// Chinese is split by script or region. "zh-Hant-HK" and "zh-TW" give ZH-TW. "zh-CN", "zh-SG"
    /// and "zh-Hans" give ZH-CN. Any Portuguese culture, including "pt-PT", gives PT-BR. Other
    /// cultures reduce to their two-letter code, so "de-AT" becomes "DE" and "fr-CA" becomes "FR".
    /// An unsupported language such as "fi-FI" gives "fi", which Normalize turns into "EN". The
    /// invariant culture reports "iv" and also ends up as EN.
    /// </summary>
    internal static string SystemLanguage()
    { var ui=System.Globalization.CultureInfo.CurrentUICulture; if(ui.Name.StartsWith("zh",StringComparison.OrdinalIgnoreCase))return ui.Name.Contains("TW",StringComparison.OrdinalIgnoreCase)||ui.Name.Contains("HK",StringComparison.OrdinalIgnoreCase)||ui.Name.Contains("Hant",StringComparison.OrdinalIgnoreCase)?"ZH-TW":"ZH-CN"; if(ui.TwoLetterISOLanguageName=="pt")return "PT-BR"; return Normalize(ui.TwoLetterISOLanguageName); }
    /// <summary>
    /// Clones the culture's NumberFormat because the instance from GetCultureInfo is read-only, and
    /// setting CurrencySymbol on it would throw InvalidOperationException. Three codes map to
    /// symbols; any other currency string is used verbatim as the symbol. The decimals count is
    /// formatted with the invariant culture so the format string stays ASCII, for example "C2".
    /// Example: Money("en", 1234.5, "USD") formats with en-GB patterns and gives "$1,234.50".
    /// </summary>
    internal static string Money(string language,double value,string currency,int decimals=2)
    { var format=(System.Globalization.NumberFormatInfo)Culture(language).NumberFormat.Clone(); format.CurrencySymbol=currency switch{"USD"=>"$","EUR"=>"€","PLN"=>"zł",_=>currency}; return value.ToString("C"+decimals.ToString(System.Globalization.CultureInfo.InvariantCulture),format); }
    /// <summary>
    /// The kind is trimmed, uppercased and has underscores turned into spaces, so "print_profile"
    /// becomes "PRINT PROFILE" and then "PRINT REWARD". Null, an empty string, "OTHER REWARD" and
    /// "MAKERWORLD REWARD" all collapse to "REWARD". Only the listed kinds are passed to Text,
    /// in the tables' sentence case ("Print reward"), and the result is shown uppercase. Any other
    /// kind is returned as the caller gave it, untrimmed, and null becomes an empty string.
    /// </summary>
    internal static string RewardKind(string language,string? kind)
    { string raw=(kind??"").Trim().ToUpperInvariant().Replace('_',' '); raw=raw is ""or"OTHER REWARD"or"MAKERWORLD REWARD"?"REWARD":raw is "PRINT PROFILE"?"PRINT REWARD":raw; return raw is "REWARD" or "BOOSTS"or "BOOST" or "PRINT REWARD" or "MODEL REWARD" or "DAILY PROFILE REWARD" or "REWARD SUMMARY" or "WHILE YOU WERE AWAY" or "TEST" ? Text(language,raw[..1]+raw[1..].ToLowerInvariant()).ToUpperInvariant() : kind ?? ""; }
    /// <summary>
    /// An exact, case-insensitive match on the whole literal source gets the literal prefix plus
    /// RewardKind("reward"). For DE that kind resolves through Dictionary to "BELOHNUNG". Otherwise
    /// the source is split at the first '•', and the left side is trimmed and passed to RewardKind.
    /// For example, "PRINT_PROFILE • model 12" in DE gives "DRUCKBELOHNUNG • model 12". The right
    /// side is treated by the kind as written. "TEST" is handled recursively. "REWARD SUMMARY" and
    /// "WHILE YOU WERE AWAY" go through RewardSummary. Anything else is kept. These comparisons are
    /// case-sensitive. A source without '•' is handled entirely by RewardKind.
    /// </summary>
    internal static string RewardDetail(string language,string source)
    { if(string.Equals(source,"MakerWorld reward",StringComparison.OrdinalIgnoreCase))return "MakerWorld • "+RewardKind(language,"reward"); int i=source.IndexOf('•'); if(i>=0){var kind=source[..i].Trim();var detail=source[(i+1)..].Trim();var localizedKind=RewardKind(language,kind);var localizedDetail=kind=="TEST"?RewardDetail(language,detail):kind is "REWARD SUMMARY" or "WHILE YOU WERE AWAY"?RewardSummary(language,detail):detail;return localizedKind+" • "+localizedDetail;} return RewardKind(language,source); }
    /// <summary>
    /// Only text matching exactly "&lt;digits&gt; new rewards" is rewritten. "1 new reward" and "3
    /// new rewards!" come back unchanged. On a match the count is placed into the localized "New
    /// rewards: {0}" pattern and formatted with the language's culture, so "5 new rewards" becomes
    /// "New rewards: 5" where no table has the key. A digit run larger than int.MaxValue makes
    /// int.Parse throw OverflowException.
    /// </summary>
    internal static string RewardSummary(string language,string text)
    { var match=System.Text.RegularExpressions.Regex.Match(text,@"^(\d+) new rewards$",System.Text.RegularExpressions.RegexOptions.CultureInvariant); if(!match.Success)return text; return string.Format(Culture(language),Text(language,"New rewards: {0}"),int.Parse(match.Groups[1].Value,System.Globalization.CultureInfo.InvariantCulture)); }

    /// <summary>
    /// Returns null, not an empty string, for any language without a notice, so callers can tell
    /// "no notice" apart from an empty notice.
    /// </summary>
    internal static string? PrivacyNotice(string language) => PrivacyNotices.TryGetValue(Normalize(language), out var value) ? value : null;
    /// <summary>
    /// Reads only RewardTextOverrides. Unlike Text, it skips positional overrides and all other
    /// tables, and it has no separate handling for EN.
    /// </summary>
    internal static string RewardsText(string language, string key)
    {
        // Normalizing lets lowercase codes and null reach the uppercase keys; null and unknown
        // codes resolve to EN, which has no map here.
        var normalized = Normalize(language);
        // An exact-key match returns the override. On any miss the key itself is returned
        // unchanged, so callers pass the English text as the key.
        return RewardTextOverrides.TryGetValue(normalized, out var map) && map.TryGetValue(key, out var value) ? value : key;
    }

    /// <summary>
    /// The switch lists 22 codes. EN, and any unknown code that Normalize turns into EN, fall to
    /// the default arm. These strings do not pass through Text, so table entries never change them;
    /// a new language needs its own arm here.
    /// </summary>
    internal static string VoluntarySupport(string language) => Normalize(language) switch
    {
        "PL" => "Wesprzyj na Ko-fi", "DE" => "Auf Ko-fi unterstützen", "FR" => "Soutenir sur Ko-fi", "ES" => "Apoyar en Ko-fi",
        "IT" => "Sostieni su Ko-fi", "NL" => "Steun via Ko-fi", "SV" => "Stöd via Ko-fi", "HU" => "Támogatás a Ko-fi oldalon",
        "PT-BR" => "Apoiar no Ko-fi", "RU" => "Поддержать на Ko-fi", "JA" => "Ko-fi で支援する", "KO" => "Ko-fi에서 후원하기",
        "ZH-CN" => "通过 Ko-fi 支持", "ZH-TW" => "透過 Ko-fi 贊助", "CS" => "Podpořit na Ko-fi", "UK" => "Підтримати на Ko-fi",
        "EL" => "Στήριξη μέσω Ko-fi", "RO" => "Susține pe Ko-fi", "TH" => "สนับสนุนผ่าน Ko-fi", "TR" => "Ko-fi üzerinden destekle",
        "VI" => "Ủng hộ qua Ko-fi", "ID" => "Dukung melalui Ko-fi", _ => "Support on Ko-fi",
    };
}
