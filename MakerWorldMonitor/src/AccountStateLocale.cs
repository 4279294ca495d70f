/*
 * Returns fixed account-state messages in the requested UI language from a jagged table of four
 * rows. Text passes the language through ObdazoLocale.Normalize and finds the position of the
 * matching entry in ObdazoLocale.Supported. That position is the column, and the integer value of
 * the AccountDataMessage is the row. A language with no matching entry falls back to column zero,
 * the strings marked en. Adding a message needs a full new row plus an enum value whose integer
 * equals that row's index. Adding a language needs one string in every row, at that language's
 * position in Supported.
 */
namespace MakerWorldMonitor;

// Canonical UI language values: en,pl,de,fr,es,it,nl,sv,hu,pt,ru,ja,ko,zh-CN,zh-TW,cs,uk,el,ro,th,tr,vi,id
internal static class AccountStateLocale
{
    /// <summary>
    /// Rows are indexed by (int)AccountDataMessage and columns follow the order of
    /// ObdazoLocale.Supported. Each row must hold one string per supported language in exactly
    /// that order, or Text returns the wrong language or throws.
    /// </summary>
    internal static readonly string[][] Messages =
    [
        [
            /* en */ "Your MakerWorld account is connected. No rewards or transactions have been recorded yet.",
            /* pl */ "Twoje konto MakerWorld jest połączone. Nie ma jeszcze nagród ani transakcji.",
            /* de */ "Dein MakerWorld-Konto ist verbunden. Es sind noch keine Prämien oder Transaktionen vorhanden.",
            /* fr */ "Votre compte MakerWorld est connecté. Aucune récompense ni transaction pour le moment.",
            /* es */ "Tu cuenta de MakerWorld está conectada. Todavía no hay recompensas ni transacciones.",
            /* it */ "Il tuo account MakerWorld è collegato. Non ci sono ancora premi o transazioni.",
            /* nl */ "Je MakerWorld-account is verbonden. Er zijn nog geen beloningen of transacties.",
            /* sv */ "Ditt MakerWorld-konto är anslutet. Det finns inga belöningar eller transaktioner ännu.",
            /* hu */ "A MakerWorld-fiókod csatlakoztatva van. Még nincsenek jutalmak vagy tranzakciók.",
            /* pt */ "Sua conta MakerWorld está conectada. Ainda não há recompensas ou transações.",
            /* ru */ "Аккаунт MakerWorld подключён. Наград и транзакций пока нет.",
            /* ja */ "MakerWorldアカウントは接続済みです。報酬や取引はまだありません。",
            /* ko */ "MakerWorld 계정이 연결되었습니다. 아직 보상이나 거래가 없습니다.",
            /* zh-CN */ "MakerWorld 账户已连接。目前还没有奖励或交易记录。",
            /* zh-TW */ "MakerWorld 帳戶已連線。目前還沒有獎勵或交易紀錄。",
            /* cs */ "Váš účet MakerWorld je připojen. Zatím nejsou žádné odměny ani transakce.",
            /* uk */ "Обліковий запис MakerWorld підключено. Нагород і транзакцій поки немає.",
            /* el */ "Ο λογαριασμός MakerWorld είναι συνδεδεμένος. Δεν υπάρχουν ακόμη ανταμοιβές ή συναλλαγές.",
            /* ro */ "Contul MakerWorld este conectat. Nu există încă recompense sau tranzacții.",
            /* th */ "เชื่อมต่อบัญชี MakerWorld แล้ว ยังไม่มีรางวัลหรือธุรกรรม",
            /* tr */ "MakerWorld hesabınız bağlı. Henüz ödül veya işlem yok.",
            /* vi */ "Tài khoản MakerWorld đã kết nối. Chưa có phần thưởng hoặc giao dịch.",
            /* id */ "Akun MakerWorld Anda terhubung. Belum ada hadiah atau transaksi."
        ],
        [
            /* en */ "MakerWorld data is temporarily unavailable. Last verified data will be retained.",
            /* pl */ "Dane MakerWorld są chwilowo niedostępne. Ostatnie zweryfikowane dane zostają zachowane.",
            /* de */ "MakerWorld-Daten sind vorübergehend nicht verfügbar. Zuletzt geprüfte Daten bleiben erhalten.",
            /* fr */ "Les données MakerWorld sont temporairement indisponibles. Les dernières données vérifiées sont conservées.",
            /* es */ "Los datos de MakerWorld no están disponibles temporalmente. Se conservan los últimos datos verificados.",
            /* it */ "I dati MakerWorld sono temporaneamente non disponibili. Gli ultimi dati verificati vengono conservati.",
            /* nl */ "MakerWorld-gegevens zijn tijdelijk niet beschikbaar. De laatst geverifieerde gegevens blijven behouden.",
            /* sv */ "MakerWorld-data är tillfälligt otillgängliga. Senast verifierade data behålls.",
            /* hu */ "A MakerWorld adatai átmenetileg nem érhetők el. Az utoljára ellenőrzött adatok megmaradnak.",
            /* pt */ "Os dados do MakerWorld estão temporariamente indisponíveis. Os últimos dados verificados serão mantidos.",
            /* ru */ "Данные MakerWorld временно недоступны. Последние проверенные данные сохранены.",
            /* ja */ "MakerWorldのデータは一時的に取得できません。最後に確認できたデータは保持されます。",
            /* ko */ "MakerWorld 데이터를 일시적으로 불러올 수 없습니다. 마지막으로 확인된 데이터는 유지됩니다.",
            /* zh-CN */ "MakerWorld 数据暂时无法获取。将保留上次验证的数据。",
            /* zh-TW */ "MakerWorld 資料暫時無法取得。將保留上次驗證的資料。",
            /* cs */ "Data MakerWorld jsou dočasně nedostupná. Poslední ověřená data zůstávají zachována.",
            /* uk */ "Дані MakerWorld тимчасово недоступні. Останні перевірені дані збережено.",
            /* el */ "Τα δεδομένα MakerWorld δεν είναι προσωρινά διαθέσιμα. Διατηρούνται τα τελευταία επαληθευμένα δεδομένα.",
            /* ro */ "Datele MakerWorld sunt temporar indisponibile. Ultimele date verificate sunt păstrate.",
            /* th */ "ข้อมูล MakerWorld ไม่พร้อมใช้งานชั่วคราว ข้อมูลที่ตรวจสอบล่าสุดจะยังคงอยู่",
            /* tr */ "MakerWorld verileri geçici olarak kullanılamıyor. Son doğrulanan veriler korunur.",
            /* vi */ "Dữ liệu MakerWorld tạm thời không khả dụng. Dữ liệu đã xác minh gần nhất được giữ lại.",
            /* id */ "Data MakerWorld sementara tidak tersedia. Data terakhir yang terverifikasi tetap disimpan."
        ],
        [
            /* en */ "Account verification is required before monitoring can begin.",
            /* pl */ "Przed rozpoczęciem monitorowania trzeba zweryfikować konto.",
            /* de */ "Vor dem Monitoring muss das Konto bestätigt werden.",
            /* fr */ "Le compte doit être vérifié avant de commencer le suivi.",
            /* es */ "Debes verificar la cuenta antes de iniciar la supervisión.",
            /* it */ "È necessario verificare l’account prima di avviare il monitoraggio.",
            /* nl */ "Het account moet worden geverifieerd voordat de bewaking kan beginnen.",
            /* sv */ "Kontot måste verifieras innan övervakningen kan börja.",
            /* hu */ "A figyelés megkezdése előtt ellenőrizni kell a fiókot.",
            /* pt */ "É necessário verificar a conta antes de iniciar o monitoramento.",
            /* ru */ "Перед началом мониторинга необходимо подтвердить аккаунт.",
            /* ja */ "監視を開始する前にアカウントの確認が必要です。",
            /* ko */ "모니터링을 시작하려면 계정 확인이 필요합니다.",
            /* zh-CN */ "开始监控前需要验证账户。",
            /* zh-TW */ "開始監控前需要驗證帳戶。",
            /* cs */ "Před zahájením sledování je nutné ověřit účet.",
            /* uk */ "Перед початком моніторингу необхідно підтвердити обліковий запис.",
            /* el */ "Απαιτείται επαλήθευση λογαριασμού πριν αρχίσει η παρακολούθηση.",
            /* ro */ "Contul trebuie verificat înainte de începerea monitorizării.",
            /* th */ "ต้องยืนยันบัญชีก่อนเริ่มการติดตาม",
            /* tr */ "İzleme başlamadan önce hesabın doğrulanması gerekir.",
            /* vi */ "Cần xác minh tài khoản trước khi bắt đầu theo dõi.",
            /* id */ "Akun harus diverifikasi sebelum pemantauan dimulai."
        ],
        [
            /* en */ "No entries yet.", /* pl */ "Nie ma jeszcze wpisów.", /* de */ "Noch keine Einträge.",
            /* fr */ "Aucune entrée pour le moment.", /* es */ "Todavía no hay registros.", /* it */ "Nessuna voce per ora.",
            /* nl */ "Nog geen vermeldingen.", /* sv */ "Inga poster ännu.", /* hu */ "Még nincsenek bejegyzések.",
            /* pt */ "Ainda não há registros.", /* ru */ "Записей пока нет.", /* ja */ "記録はまだありません。",
            /* ko */ "아직 기록이 없습니다.", /* zh-CN */ "暂无记录。", /* zh-TW */ "尚無紀錄。",
            /* cs */ "Zatím žádné záznamy.", /* uk */ "Записів поки немає.", /* el */ "Δεν υπάρχουν ακόμη εγγραφές.",
            /* ro */ "Nu există încă înregistrări.", /* th */ "ยังไม่มีรายการ", /* tr */ "Henüz kayıt yok.",
            /* vi */ "Chưa có mục nào.", /* id */ "Belum ada entri."
        ]
    ];

    /// <summary>
    /// Nothing is cached, so the language is resolved again on every call by a linear search over
    /// Supported. The result is the string instance stored in Messages, so the same arguments
    /// always return the same reference.
    /// </summary>
    internal static string Text(string language, AccountDataMessage message)
    {
        // The match below uses exact ordinal string equality. Only a normalized value that equals
        // some Code character for character selects a column; any other spelling or letter case
        // lands in the fallback column.
        string code = ObdazoLocale.Normalize(language);
        // FindIndex returns the first position whose Code matches, or -1 when none does. If two
        // Supported entries shared a code, the later entry's column would never be read.
        int index = Array.FindIndex(ObdazoLocale.Supported, item => item.Code == code);
        // Example: if the normalized code equals Supported[3].Code and the message's integer value
        // is 3, the result is Messages[3][3]. If no code matched, index is -1 and the result is
        // Messages[3][0]. A message value below 0 or above 3 throws IndexOutOfRangeException
        // instead of falling back.
        return Messages[(int)message][index < 0 ? 0 : index];
    }
}
