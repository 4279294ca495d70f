/*
 * Supplies translated labels for the gift-card wallet widget, such as its title, goal-editor
 * buttons, points captions and the invalid-goal message. Callers pass a language and one of the
 * slot constants. Text normalizes the language through ObdazoLocale.Normalize, looks the result up
 * case-insensitively in one static table, and returns the string at that position in the row. The
 * table is built once when the class is first used and afterwards is only read by Text, so calls
 * share no changing state. English is the fallback row, both for a language with no row and for a
 * slot past the end of a shorter row, so every slot constant must point at a real position in the
 * English row.
 */
namespace MakerWorldMonitor;

/// <summary>
/// Widget text for gift-card wallet chrome.
/// </summary>
internal static class GiftCardWalletLocale
{
    // Slot indices into each language row; slots 11 to 14 have no named caller.
    internal const int GiftWalletTitle = 0, GiftWalletSubtitle = 1, GiftDisclaimer = 2, GoalEditorTitle = 3,
        GoalEditorSave = 4, GiftEarnedValue = 5, GiftPointsCost = 6, GiftLeftCaption = 7, GiftNextCaption = 8,
        GiftNext40Caption = 9, GiftEuroCaption = 10, GoalInvalid = 15;

    /// <summary>
    /// Returns the label at a fixed slot index for the given language. Any language whose
    /// normalized key has no row in the table gets the English text for the same index, so every
    /// caller sees a label even for unsupported languages.
    /// </summary>
    internal static string Text(string? language, int index)
    {
        // Lookup goes through the normalized code, not the raw input. Keys in the table must match
        // what normalization produces, such as the hyphenated regional forms "PT-BR", "ZH-CN" and
        // "ZH-TW".
        string normalized = ObdazoLocale.Normalize(language);
        // A language row that is shorter than the requested index is treated like a missing
        // language, so that slot comes from English rather than another language's row.
        if (!Strings.TryGetValue(normalized, out string[]? values) || index < 0 || index >= values.Length)
            return Strings["EN"][index];
        // Reached only when the row exists and the index fits inside it. TryGetValue runs first in
        // the condition above, so values is already set before its Length is read. For example, a
        // normalized key of "DE" with GiftWalletTitle (0) returns "GESCHENKKARTEN-ÜBERSICHT". An
        // unmatched key such as "XX" with GoalEditorSave (4) takes the branch above and gets
        // "SAVE". That fallback indexes the English row with no range check, so an index below 0
        // or above 15 throws IndexOutOfRangeException there instead of returning a label.
        return values[index];
    }

    /// <summary>
    /// Each row is positional: slot N in every language must hold the same label as slot N in "EN".
    /// A new label therefore goes at the same index in each row, and inserting one in the middle
    /// would shift the meaning of every later constant. The comparer makes keys case-insensitive,
    /// so "pt-br" and "PT-BR" find the same row. Rows are assigned through the indexer, so a
    /// repeated key, including one that differs only in case, replaces the earlier row rather than
    /// throwing. The 16-entry "EN" row must stay in the table because Text indexes it directly.
    /// </summary>
    private static readonly Dictionary<string, string[]> Strings = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EN"] = ["GIFT CARD WALLET", "AVAILABLE TO REDEEM • EU", "Estimate only • No automatic redemption",
            "SET GOAL", "SAVE", "TOTAL REDEEMABLE VALUE", "pts each", "points left after estimated gift cards",
            "pts to next €40", "PROGRESS TO NEXT €40", "pts used in estimate", "POINTS BALANCE", "ESTIMATED VALUE",
            "NEXT GIFT CARD", "EU GIFT CARDS (FIXED RATES)", "Enter a positive whole number."],
        ["PL"] = ["PORTFEL KART PODARUNKOWYCH", "MOŻLIWE DO WYMIANY • UE", "Tylko szacunek • Bez automatycznej wymiany",
            "USTAW CEL", "ZAPISZ", "ŁĄCZNA WARTOŚĆ KART", "pkt za kartę",
            "pkt pozostałe po symulacji kart", "pkt do kolejnej karty €40", "POSTĘP DO KOLEJNEJ KARTY €40",
            "pkt uwzględnionych", "SALDO PUNKTÓW", "SZACOWANA WARTOŚĆ", "NASTĘPNA KARTA",
            "KARTY UE (STAŁE STAWKI)", "Wpisz dodatnią liczbę całkowitą."],
        ["DE"] = ["GESCHENKKARTEN-ÜBERSICHT", "EINLÖSBAR • EU", "Nur Schätzung • Keine automatische Einlösung",
            "ZIEL SETZEN", "SPEICHERN", "GESAMTWERT DER GESCHENKKARTEN", "Pkt. je Karte",
            "Pkt. nach geschätzten Geschenkkarten übrig", "Pkt. bis zur nächsten €40-Karte",
            "FORTSCHRITT BIS €40", "Pkt. in der Schätzung", "PUNKTESALDO", "GESCHÄTZTER WERT",
            "NÄCHSTE GESCHENKKARTE", "EU-KARTEN (FESTE WERTE)", "Bitte positive ganze Zahl eingeben."],
        ["FR"] = ["PORTEFEUILLE CARTES-CADEAUX", "ÉCHANGE POSSIBLE • UE", "Estimation • Aucun échange automatique",
            "DÉFINIR L’OBJECTIF", "ENREGISTRER", "VALEUR TOTALE ÉCHANGEABLE", "pts par carte",
            "pts restants après estimation des cartes", "pts avant la prochaine carte €40",
            "PROGRESSION VERS €40", "pts pris en compte", "SOLDE DE POINTS", "VALEUR ESTIMÉE",
            "PROCHAINE CARTE", "CARTES UE (TAUX FIXES)", "Saisissez un entier positif."],
        ["ES"] = ["CARTERA DE TARJETAS REGALO", "CANJEABLE • UE", "Solo estimación • Sin canje automático",
            "FIJAR META", "GUARDAR", "VALOR TOTAL CANJEABLE", "pts por tarjeta",
            "pts restantes tras estimar tarjetas", "pts para la próxima tarjeta de €40",
            "PROGRESO HACIA €40", "pts estimados utilizados", "SALDO DE PUNTOS", "VALOR ESTIMADO",
            "PRÓXIMA TARJETA", "TARJETAS UE (TARIFAS FIJAS)", "Introduce un número entero positivo."],
        ["IT"] = ["PORTAFOGLIO CARTE REGALO", "RISCATTABILE • UE", "Solo stima • Nessun riscatto automatico",
            "IMPOSTA OBIETTIVO", "SALVA", "VALORE TOTALE RISCATTABILE", "punti per carta",
            "punti restanti dopo stima carte", "punti alla prossima carta da €40",
            "AVANZAMENTO VERSO €40", "punti stimati utilizzati", "SALDO PUNTI", "VALORE STIMATO",
            "PROSSIMA CARTA", "CARTE UE (TARIFFE FISSE)", "Inserisci un intero positivo."],
        ["NL"] = ["CADEAUKAARTOVERZICHT", "INWISSELBAAR • EU", "Alleen schatting • Niet automatisch inwisselen",
            "DOEL INSTELLEN", "OPSLAAN", "TOTAAL INWISSELBARE WAARDE", "punten per kaart",
            "punten over na schatting cadeaubonnen", "punten tot volgende €40-kaart",
            "VOORTGANG NAAR €40", "punten meegerekend", "PUNTENSALDO", "GESCHATTE WAARDE",
            "VOLGENDE CADEAUKAART", "EU-KAARTEN (VASTE KOERS)", "Voer een positief geheel getal in."],
        ["SV"] = ["PRESENTKORTSPLÅNBOK", "KAN LÖSAS IN • EU", "Endast uppskattning • Ingen automatisk inlösen",
            "ANGE MÅL", "SPARA", "TOTALT INLÖSENVÄRDE", "poäng per kort", "poäng kvar efter kortberäkning",
            "poäng till nästa €40-kort", "FRAMSTEG TILL €40", "poäng i beräkningen", "POÄNGSALDO",
            "UPPSKATTAT VÄRDE", "NÄSTA PRESENTKORT", "EU-KORT (FASTA KURSER)", "Ange ett positivt heltal."],
        ["HU"] = ["AJÁNDÉKKÁRTYA-TÁRCA", "BEVÁLTHATÓ • EU", "Csak becslés • Nincs automatikus beváltás",
            "CÉL BEÁLLÍTÁSA", "MENTÉS", "TELJES BEVÁLTHATÓ ÉRTÉK", "pont kártyánként",
            "pont maradt a kártyabecslés után", "pont a következő €40 kártyáig", "HALADÁS €40 FELÉ",
            "pont a becslésben", "PONTEGYENLEG", "BECSÜLT ÉRTÉK", "KÖVETKEZŐ KÁRTYA",
            "EU KÁRTYÁK (FIX ÁRAK)", "Adjon meg pozitív egész számot."],
        ["PT-BR"] = ["CARTEIRA DE CARTÕES-PRESENTE", "DISPONÍVEL PARA TROCA • UE", "Apenas estimativa • Sem resgate automático",
            "DEFINIR META", "SALVAR", "VALOR TOTAL RESGATÁVEL", "pontos por cartão",
            "pontos restantes após estimativa de cartões", "pontos para próximo cartão de €40",
            "PROGRESSO ATÉ €40", "pontos na estimativa", "SALDO DE PONTOS", "VALOR ESTIMADO",
            "PRÓXIMO CARTÃO", "CARTÕES UE (VALORES FIXOS)", "Insira um número inteiro positivo."],
        ["RU"] = ["КОШЕЛЁК ПОДАРОЧНЫХ КАРТ", "ДОСТУПНО К ОБМЕНУ • ЕС", "Только оценка • Без автоматического обмена",
            "ЗАДАТЬ ЦЕЛЬ", "СОХРАНИТЬ", "ОБЩАЯ СТОИМОСТЬ КАРТ", "очков за карту",
            "очков осталось после расчёта карт", "очков до следующей карты €40", "ПРОГРЕСС ДО €40",
            "очков учтено", "БАЛАНС ОЧКОВ", "ОЦЕНОЧНАЯ СТОИМОСТЬ", "СЛЕДУЮЩАЯ КАРТА",
            "КАРТЫ ЕС (ФИКС. СТАВКИ)", "Введите положительное целое число."],
        ["JA"] = ["ギフトカードウォレット", "交換可能・EU", "概算のみ・自動交換なし", "目標を設定", "保存",
            "交換可能な合計額", "ポイント/枚", "カード換算後の残りポイント", "次の€40までのポイント",
            "次の€40までの進捗", "見積もり使用ポイント", "ポイント残高", "推定価値", "次のギフトカード",
            "EUカード（固定レート）", "正の整数を入力してください。"],
        ["KO"] = ["기프트 카드 지갑", "교환 가능 • EU", "예상 금액 • 자동 교환 없음", "목표 설정", "저장",
            "교환 가능한 총액", "카드당 포인트", "카드 예상 교환 후 남은 포인트", "다음 €40 카드까지 포인트",
            "다음 €40 카드 진행률", "예상 사용 포인트", "포인트 잔액", "예상 가치", "다음 기프트 카드",
            "EU 카드 (고정 비율)", "양의 정수를 입력하세요."],
        ["ZH-CN"] = ["礼品卡钱包", "可兑换 • 欧盟", "仅为估算 • 不自动兑换", "设置目标", "保存",
            "可兑换总价值", "积分/张", "礼品卡估算后剩余积分", "距下一张€40卡的积分",
            "距下一张€40卡的进度", "预计使用积分", "积分余额", "预估价值", "下一张礼品卡",
            "欧盟礼品卡（固定兑换率）", "请输入正整数。"],
        ["ZH-TW"] = ["禮品卡錢包", "可兌換 • 歐盟", "僅供估算 • 不自動兌換", "設定目標", "儲存",
            "可兌換總價值", "點數/張", "禮品卡估算後剩餘點數", "距下一張€40卡的點數",
            "距下一張€40卡的進度", "預計使用點數", "點數餘額", "預估價值", "下一張禮品卡",
            "歐盟禮品卡（固定兌換率）", "請輸入正整數。"],
        ["CS"] = ["PENĚŽENKA DÁRKOVÝCH KARET", "K VÝMĚNĚ • EU", "Pouze odhad • Bez automatické výměny",
            "NASTAVIT CÍL", "ULOŽIT", "CELKOVÁ HODNOTA KARET", "bodů za kartu",
            "bodů zbývá po odhadu karet", "bodů do další karty €40", "POSTUP K DALŠÍM €40",
            "bodů v odhadu", "ZŮSTATEK BODŮ", "ODHADOVANÁ HODNOTA", "DALŠÍ KARTA",
            "EU KARTY (PEVNÉ SAZBY)", "Zadejte kladné celé číslo."],
        ["UK"] = ["ГАМАНЕЦЬ ПОДАРУНКОВИХ КАРТОК", "ДОСТУПНО ДЛЯ ОБМІНУ • ЄС", "Лише оцінка • Без автоматичного обміну",
            "ВСТАНОВИТИ ЦІЛЬ", "ЗБЕРЕГТИ", "ЗАГАЛЬНА ВАРТІСТЬ КАРТОК", "балів за картку",
            "балів залишилось після розрахунку карток", "балів до наступної картки €40", "ПРОГРЕС ДО €40",
            "балів у розрахунку", "БАЛАНС БАЛІВ", "ОЦІНОЧНА ВАРТІСТЬ", "НАСТУПНА КАРТКА",
            "КАРТКИ ЄС (ФІКСОВАНІ СТАВКИ)", "Введіть додатне ціле число."],
        ["EL"] = ["ΠΟΡΤΟΦΟΛΙ ΔΩΡΟΚΑΡΤΩΝ", "ΔΙΑΘΕΣΙΜΟ ΓΙΑ ΕΞΑΡΓΥΡΩΣΗ • ΕΕ", "Μόνο εκτίμηση • Χωρίς αυτόματη εξαργύρωση",
            "ΟΡΙΣΜΟΣ ΣΤΟΧΟΥ", "ΑΠΟΘΗΚΕΥΣΗ", "ΣΥΝΟΛΙΚΗ ΑΞΙΑ ΚΑΡΤΩΝ", "πόντοι ανά κάρτα",
            "πόντοι που απομένουν μετά τον υπολογισμό καρτών", "πόντοι για επόμενη κάρτα €40",
            "ΠΡΟΟΔΟΣ ΠΡΟΣ €40", "πόντοι στην εκτίμηση", "ΥΠΟΛΟΙΠΟ ΠΟΝΤΩΝ", "ΕΚΤΙΜΩΜΕΝΗ ΑΞΙΑ",
            "ΕΠΟΜΕΝΗ ΚΑΡΤΑ", "ΚΑΡΤΕΣ ΕΕ (ΣΤΑΘΕΡΕΣ ΤΙΜΕΣ)", "Δώστε θετικό ακέραιο αριθμό."],
        ["RO"] = ["PORTOFEL CARDURI CADOU", "DISPONIBIL PENTRU SCHIMB • UE", "Doar estimare • Fără schimb automat",
            "SETEAZĂ ȚINTA", "SALVEAZĂ", "VALOARE TOTALĂ SCHIMBABILĂ", "puncte per card",
            "puncte rămase după estimarea cardurilor", "puncte până la următorul card €40",
            "PROGRES PÂNĂ LA €40", "puncte incluse", "SOLD PUNCTE", "VALOARE ESTIMATĂ",
            "URMĂTORUL CARD", "CARDURI UE (RATE FIXE)", "Introdu un număr întreg pozitiv."],
        ["TH"] = ["กระเป๋าบัตรของขวัญ", "แลกได้ • สหภาพยุโรป", "เป็นเพียงการประมาณ • ไม่แลกอัตโนมัติ",
            "ตั้งเป้าหมาย", "บันทึก", "มูลค่ารวมที่แลกได้", "แต้มต่อบัตร",
            "แต้มคงเหลือหลังประเมินบัตรของขวัญ", "แต้มถึงบัตร €40 ถัดไป", "ความคืบหน้าถึง €40",
            "แต้มที่ใช้คำนวณ", "ยอดแต้ม", "มูลค่าโดยประมาณ", "บัตรของขวัญใบถัดไป",
            "บัตร EU (อัตราคงที่)", "กรุณาใส่จำนวนเต็มบวก"],
        ["TR"] = ["HEDİYE KARTI CÜZDANI", "KULLANILABİLİR • AB", "Yalnızca tahmin • Otomatik kullanım yok",
            "HEDEF BELİRLE", "KAYDET", "TOPLAM KULLANILABİLİR DEĞER", "kart başına puan",
            "kart tahmini sonrası kalan puan", "sonraki €40 karta puan", "€40 İÇİN İLERLEME",
            "hesaplanan puan", "PUAN BAKİYESİ", "TAHMİNİ DEĞER", "SONRAKİ HEDİYE KARTI",
            "AB KARTLARI (SABİT ORAN)", "Pozitif tam sayı girin."],
        ["VI"] = ["VÍ THẺ QUÀ TẶNG", "CÓ THỂ ĐỔI • EU", "Chỉ ước tính • Không tự động đổi",
            "ĐẶT MỤC TIÊU", "LƯU", "TỔNG GIÁ TRỊ CÓ THỂ ĐỔI", "điểm mỗi thẻ",
            "điểm còn lại sau ước tính thẻ", "điểm đến thẻ €40 tiếp theo", "TIẾN ĐỘ ĐẾN €40",
            "điểm đã tính", "SỐ DƯ ĐIỂM", "GIÁ TRỊ ƯỚC TÍNH", "THẺ QUÀ TIẾP THEO",
            "THẺ EU (TỶ LỆ CỐ ĐỊNH)", "Nhập số nguyên dương."],
        ["ID"] = ["DOMPET KARTU HADIAH", "DAPAT DITUKAR • UE", "Hanya perkiraan • Tanpa penukaran otomatis",
            "ATUR TARGET", "SIMPAN", "TOTAL NILAI YANG DAPAT DITUKAR", "poin per kartu",
            "poin tersisa setelah estimasi kartu", "poin ke kartu €40 berikutnya",
            "PROGRES KE €40", "poin dalam perkiraan", "SALDO POIN", "NILAI PERKIRAAN",
            "KARTU HADIAH BERIKUTNYA", "KARTU UE (NILAI TETAP)", "Masukkan bilangan bulat positif."],
    };
}
