// Sign-in panel locales + dynamic status text.
using System;
using System.Collections.Generic;

namespace MakerWorldMonitor
{
    /// <summary>
    /// Maps a fixed set of sign-in panel text keys to translated strings. Keys gives each key its
    /// position, and Words holds one array per language in that same order, so the two tables must
    /// change together. A key added to Keys needs a matching entry, at the same index, in every
    /// array in Words.
    /// </summary>
    internal static class SignInLocale
    {
        /// <summary>
        /// The position in this array is the index into every language array in Words. TITLE is 0,
        /// CHECK is 7 and RETRY_AT is 8. Inserting a key anywhere but the end shifts every later
        /// index, so all language arrays must be edited at the same position. Otherwise Text
        /// returns the wrong string, or throws for an array that comes up short.
        /// </summary>
        private static readonly string[] Keys =
        {
            "TITLE","CURRENT_MW","CURRENT_BAMBU","CURRENT_PROVIDER",
            "UNKNOWN","INSTRUCTIONS","HELP","CHECK","RETRY_AT"
        };

        /// <summary>
        /// Resolves a key in two steps. First it finds the key's index in Keys, then it picks the
        /// string at that index from the language's array, falling back to English. For example,
        /// Text(lang, "CHECK") finds index 7. If the normalized code is "de", the case-insensitive
        /// dictionary matches "DE" and returns "ANMELDUNG PRÜFEN". An unlisted code such as "xx"
        /// returns "CHECK LOGIN" from the EN array.
        /// </summary>
        internal static string Text(string language, string key)
        {
            // Array.IndexOf compares strings with ordinary, case-sensitive equality, unlike the
            // Words lookup. So "check" is not found even though "CHECK" is. A null key matches
            // nothing, because Keys holds no null, and gives -1.
            int index = Array.IndexOf(Keys, key);
            // An unknown key comes back unchanged instead of throwing, so a misspelled key shows
            // up as its own raw name in the panel. A null key returns null here.
            if (index < 0) return key;
            // Language codes pass through ObdazoLocale.Normalize before lookup, so the dictionary
            // keys below must match whatever form that method returns. Case differences are
            // absorbed by the comparer on Words.
            string code = ObdazoLocale.Normalize(language);
            // Any code without its own array uses the EN array, so English is the one language
            // that must always be present and complete. Removing or renaming the EN entry would
            // make this indexer throw KeyNotFoundException for every unsupported language.
            if (!Words.TryGetValue(code, out string[] values)) values = Words["EN"];
            // The RETRY_AT string is returned with its {0} placeholder still in place. The caller
            // has to fill in the retry time, for example with string.Format, or the braces appear
            // literally. The CURRENT_PROVIDER and UNKNOWN strings end in a label separator, so the
            // caller is expected to append a value after them. An array shorter than Keys makes
            // this index throw IndexOutOfRangeException for the missing positions.
            return values[index];
        }

        /// <summary>
        /// Language tables, keyed by normalized code and compared with OrdinalIgnoreCase, so
        /// "pt-br" and "PT-BR" name the same entry. Because the entries use index initializers, a
        /// repeated code silently replaces the earlier array instead of failing at startup. Each
        /// array must list its strings in the exact order of Keys. Text runs only after the type
        /// initializer has set both static fields, so Words being declared below Text causes no
        /// null lookup.
        /// </summary>
        private static readonly Dictionary<string, string[]> Words = new(StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = new[]{
              "MAKERWORLD • SECURE SIGN-IN","OFFICIAL HTTPS: makerworld.com","OFFICIAL BAMBU LAB SIGN-IN: bambulab.com","SIGN-IN PROVIDER: ","UNRECOGNIZED WEBSITE — VERIFY BEFORE ENTERING CREDENTIALS:","Use your Bambu Lab account to sign in to MakerWorld. Complete password and 2FA only on the official HTTPS page below.","The app continues automatically after sign-in. Use CHECK LOGIN if needed.","CHECK LOGIN","Waiting for MakerWorld — automatic retry at {0}. Saved progress is safe."},
            ["PL"] = new[]{
              "MAKERWORLD • BEZPIECZNE LOGOWANIE","OFICJALNY HTTPS: makerworld.com","OFICJALNE LOGOWANIE BAMBU LAB: bambulab.com","DOSTAWCA LOGOWANIA: ","NIEZNANA STRONA — SPRAWDŹ ADRES PRZED PODANIEM HASŁA:","Do MakerWorld zaloguj się kontem Bambu Lab. Hasło i kod 2FA wpisuj wyłącznie na oficjalnej stronie HTTPS poniżej.","Po zalogowaniu program wznowi pracę automatycznie. W razie potrzeby kliknij SPRAWDŹ LOGOWANIE.","SPRAWDŹ LOGOWANIE","Oczekiwanie na MakerWorld — automatyczna próba o {0}. Postęp jest bezpieczny."},
            ["DE"] = new[]{
              "MAKERWORLD • SICHERE ANMELDUNG","OFFIZIELLES HTTPS: makerworld.com","OFFIZIELLE BAMBU-LAB-ANMELDUNG: bambulab.com","ANMELDEANBIETER: ","UNBEKANNTE WEBSITE — ADRESSE VOR PASSWORTEINGABE PRÜFEN:","Melde dich bei MakerWorld mit deinem Bambu-Lab-Konto an. Passwort und 2FA nur auf der offiziellen HTTPS-Seite unten eingeben.","Nach der Anmeldung geht es automatisch weiter. Falls nötig, ANMELDUNG PRÜFEN auswählen.","ANMELDUNG PRÜFEN","Warte auf MakerWorld — automatischer Versuch um {0}. Fortschritt gespeichert."},
            ["FR"] = new[]{
              "MAKERWORLD • CONNEXION SÉCURISÉE","HTTPS OFFICIEL : makerworld.com","CONNEXION BAMBU LAB OFFICIELLE : bambulab.com","FOURNISSEUR DE CONNEXION : ","SITE INCONNU — VÉRIFIEZ AVANT DE SAISIR VOTRE MOT DE PASSE :","Connectez-vous à MakerWorld avec votre compte Bambu Lab. Saisissez le mot de passe et le code 2FA uniquement sur la page HTTPS officielle.","L’application continue automatiquement après la connexion. Sinon, vérifiez la connexion.","VÉRIFIER LA CONNEXION","En attente de MakerWorld — nouvelle tentative à {0}. Progression sauvegardée."},
            ["ES"] = new[]{
              "MAKERWORLD • INICIO DE SESIÓN SEGURO","HTTPS OFICIAL: makerworld.com","ACCESO OFICIAL DE BAMBU LAB: bambulab.com","PROVEEDOR DE ACCESO: ","SITIO DESCONOCIDO — VERIFICA ANTES DE ESCRIBIR TU CONTRASEÑA:","Inicia sesión en MakerWorld con tu cuenta de Bambu Lab. Introduce la contraseña y el código 2FA solo en la página HTTPS oficial.","La aplicación continuará automáticamente después del inicio de sesión.","COMPROBAR ACCESO","Esperando a MakerWorld — nuevo intento automático a las {0}. Progreso guardado."},
            ["IT"] = new[]{
              "MAKERWORLD • ACCESSO SICURO","HTTPS UFFICIALE: makerworld.com","ACCESSO UFFICIALE BAMBU LAB: bambulab.com","PROVIDER DI ACCESSO: ","SITO SCONOSCIUTO — VERIFICA PRIMA DI INSERIRE LA PASSWORD:","Accedi a MakerWorld con il tuo account Bambu Lab. Inserisci password e codice 2FA solo nella pagina HTTPS ufficiale.","L’app continuerà automaticamente dopo l’accesso.","VERIFICA ACCESSO","In attesa di MakerWorld — nuovo tentativo automatico alle {0}. Avanzamento salvato."},
            ["NL"] = new[]{
              "MAKERWORLD • VEILIG AANMELDEN","OFFICIËLE HTTPS: makerworld.com","OFFICIËLE BAMBU LAB-AANMELDING: bambulab.com","AANMELDPROVIDER: ","ONBEKENDE WEBSITE — CONTROLEER VOORDAT JE EEN WACHTWOORD INVULT:","Meld je aan bij MakerWorld met je Bambu Lab-account. Voer wachtwoord en 2FA alleen in op de officiële HTTPS-pagina.","Na het aanmelden gaat de app automatisch verder.","AANMELDING CONTROLEREN","Wachten op MakerWorld — automatische poging om {0}. Voortgang opgeslagen."},
            ["SV"] = new[]{
              "MAKERWORLD • SÄKER INLOGGNING","OFFICIELL HTTPS: makerworld.com","OFFICIELL BAMBU LAB-INLOGGNING: bambulab.com","INLOGGNINGSTJÄNST: ","OKÄND WEBBPLATS — KONTROLLERA INNAN DU ANGER LÖSENORD:","Logga in på MakerWorld med ditt Bambu Lab-konto. Ange lösenord och 2FA endast på den officiella HTTPS-sidan.","Appen fortsätter automatiskt efter inloggningen.","KONTROLLERA INLOGGNING","Väntar på MakerWorld — automatiskt nytt försök kl. {0}. Framsteg sparade."},
            ["HU"] = new[]{
              "MAKERWORLD • BIZTONSÁGOS BEJELENTKEZÉS","HIVATALOS HTTPS: makerworld.com","HIVATALOS BAMBU LAB-BEJELENTKEZÉS: bambulab.com","BEJELENTKEZÉSI SZOLGÁLTATÓ: ","ISMERETLEN WEBHELY — JELSZÓ ELŐTT ELLENŐRIZD:","Jelentkezz be a MakerWorldbe a Bambu Lab-fiókoddal. Jelszót és 2FA-kódot csak a hivatalos HTTPS-oldalon adj meg.","A bejelentkezés után az alkalmazás automatikusan folytatja.","BEJELENTKEZÉS ELLENŐRZÉSE","Várakozás a MakerWorldre — újrapróbálkozás: {0}. Haladás mentve."},
            ["PT-BR"] = new[]{
              "MAKERWORLD • LOGIN SEGURO","HTTPS OFICIAL: makerworld.com","LOGIN OFICIAL BAMBU LAB: bambulab.com","PROVEDOR DE LOGIN: ","SITE DESCONHECIDO — VERIFIQUE ANTES DE DIGITAR A SENHA:","Entre no MakerWorld com sua conta Bambu Lab. Digite senha e código 2FA somente na página HTTPS oficial.","Após o login o aplicativo continua automaticamente.","VERIFICAR LOGIN","Aguardando MakerWorld — nova tentativa automática às {0}. Progresso salvo."},
            ["RU"] = new[]{
              "MAKERWORLD • БЕЗОПАСНЫЙ ВХОД","ОФИЦИАЛЬНЫЙ HTTPS: makerworld.com","ОФИЦИАЛЬНЫЙ ВХОД BAMBU LAB: bambulab.com","ПРОВАЙДЕР ВХОДА: ","НЕИЗВЕСТНЫЙ САЙТ — ПРОВЕРЬТЕ АДРЕС ПЕРЕД ВВОДОМ ПАРОЛЯ:","Войдите в MakerWorld с учётной записью Bambu Lab. Вводите пароль и код 2FA только на официальной HTTPS-странице.","После входа программа продолжит автоматически.","ПРОВЕРИТЬ ВХОД","Ожидание MakerWorld — повторная попытка в {0}. Прогресс сохранён."},
            ["JA"] = new[]{ "MAKERWORLD • 安全なサインイン", "公式 HTTPS: makerworld.com", "BAMBU LAB 公式ログイン: bambulab.com", "ログインプロバイダー: ", "不明なサイト — パスワード入力前に確認してください:", "Bambu Lab アカウントで MakerWorld にログインしてください。パスワードと 2FA は公式 HTTPS ページにのみ入力してください。", "ログイン後は自動的に続行します。", "ログインを確認", "MakerWorld を待機中 — {0} に自動再試行。進行状況は保存済み。" },
            ["KO"] = new[]{ "MAKERWORLD • 안전한 로그인", "공식 HTTPS: makerworld.com", "BAMBU LAB 공식 로그인: bambulab.com", "로그인 제공자: ", "알 수 없는 사이트 — 비밀번호 입력 전 주소 확인:", "Bambu Lab 계정으로 MakerWorld에 로그인하세요. 비밀번호와 2FA 코드는 공식 HTTPS 페이지에서만 입력하세요.", "로그인하면 앱이 자동으로 계속 진행됩니다.", "로그인 확인", "MakerWorld 대기 중 — {0}에 자동 재시도. 진행 상황 저장됨." },
            ["ZH-CN"] = new[]{ "MAKERWORLD • 安全登录", "官方 HTTPS：makerworld.com", "BAMBU LAB 官方登录：bambulab.com", "登录服务商：", "未知网站 — 输入密码前请核实地址：", "使用 Bambu Lab 账户登录 MakerWorld。仅在官方 HTTPS 页面输入密码和双重验证代码。", "登录后应用会自动继续。", "检查登录", "等待 MakerWorld — 将于 {0} 自动重试。进度已保存。" },
            ["ZH-TW"] = new[]{ "MAKERWORLD • 安全登入", "官方 HTTPS：makerworld.com", "BAMBU LAB 官方登入：bambulab.com", "登入服務提供者：", "未知網站 — 輸入密碼前請確認網址：", "使用 Bambu Lab 帳號登入 MakerWorld。僅在官方 HTTPS 頁面輸入密碼及雙重驗證碼。", "登入後程式會自動繼續。", "檢查登入", "等待 MakerWorld — 將於 {0} 自動重試。進度已儲存。" },
            ["CS"] = new[]{ "MAKERWORLD • BEZPEČNÉ PŘIHLÁŠENÍ", "OFICIÁLNÍ HTTPS: makerworld.com", "OFICIÁLNÍ PŘIHLÁŠENÍ BAMBU LAB: bambulab.com", "POSKYTOVATEL PŘIHLÁŠENÍ: ", "NEZNÁMÝ WEB — OVĚŘTE ADRESU PŘED ZADÁNÍM HESLA:", "Přihlaste se do MakerWorld účtem Bambu Lab. Heslo a 2FA zadávejte pouze na oficiální stránce HTTPS.", "Po přihlášení aplikace automaticky pokračuje.", "OVĚŘIT PŘIHLÁŠENÍ", "Čekání na MakerWorld — automatický pokus v {0}. Postup uložen." },
            ["UK"] = new[]{ "MAKERWORLD • БЕЗПЕЧНИЙ ВХІД", "ОФІЦІЙНИЙ HTTPS: makerworld.com", "ОФІЦІЙНИЙ ВХІД BAMBU LAB: bambulab.com", "ПОСТАЧАЛЬНИК ВХОДУ: ", "НЕВІДОМИЙ САЙТ — ПЕРЕВІРТЕ АДРЕСУ ПЕРЕД ВВЕДЕННЯМ ПАРОЛЯ:", "Увійдіть до MakerWorld через обліковий запис Bambu Lab. Пароль і код 2FA вводьте лише на офіційній HTTPS-сторінці.", "Після входу програма продовжить автоматично.", "ПЕРЕВІРИТИ ВХІД", "Очікування MakerWorld — автоматична спроба о {0}. Прогрес збережено." },
            ["EL"] = new[]{ "MAKERWORLD • ΑΣΦΑΛΗΣ ΣΥΝΔΕΣΗ", "ΕΠΙΣΗΜΟ HTTPS: makerworld.com", "ΕΠΙΣΗΜΗ ΣΥΝΔΕΣΗ BAMBU LAB: bambulab.com", "ΠΑΡΟΧΟΣ ΣΥΝΔΕΣΗΣ: ", "ΑΓΝΩΣΤΟΣ ΙΣΤΟΤΟΠΟΣ — ΕΛΕΓΞΤΕ ΠΡΙΝ ΠΛΗΚΤΡΟΛΟΓΗΣΕΤΕ ΚΩΔΙΚΟ:", "Συνδεθείτε στο MakerWorld με λογαριασμό Bambu Lab. Κωδικό και 2FA μόνο στην επίσημη σελίδα HTTPS.", "Η εφαρμογή συνεχίζει αυτόματα μετά τη σύνδεση.", "ΕΛΕΓΧΟΣ ΣΥΝΔΕΣΗΣ", "Αναμονή για MakerWorld — αυτόματη επανάληψη στις {0}. Πρόοδος αποθηκεύτηκε." },
            ["RO"] = new[]{ "MAKERWORLD • AUTENTIFICARE SIGURĂ", "HTTPS OFICIAL: makerworld.com", "AUTENTIFICARE OFICIALĂ BAMBU LAB: bambulab.com", "FURNIZOR AUTENTIFICARE: ", "SITE NECUNOSCUT — VERIFICĂ ÎNAINTE DE A INTRODUCE PAROLA:", "Autentifică-te în MakerWorld cu contul Bambu Lab. Introdu parola și codul 2FA numai pe pagina HTTPS oficială.", "Aplicația continuă automat după autentificare.", "VERIFICĂ AUTENTIFICAREA", "Așteptare MakerWorld — reîncercare automată la {0}. Progres salvat." },
            ["TH"] = new[]{ "MAKERWORLD • เข้าสู่ระบบอย่างปลอดภัย", "HTTPS อย่างเป็นทางการ: makerworld.com", "เข้าสู่ระบบ BAMBU LAB อย่างเป็นทางการ: bambulab.com", "ผู้ให้บริการเข้าสู่ระบบ: ", "เว็บไซต์ไม่รู้จัก — ตรวจสอบก่อนใส่รหัสผ่าน:", "เข้าสู่ MakerWorld ด้วยบัญชี Bambu Lab กรอกรหัสผ่านและ 2FA บนเว็บไซต์ HTTPS อย่างเป็นทางการเท่านั้น", "แอปจะทำงานต่อโดยอัตโนมัติหลังเข้าสู่ระบบ", "ตรวจสอบการเข้าสู่ระบบ", "รอ MakerWorld — ลองใหม่อัตโนมัติเวลา {0} บันทึกความคืบหน้าแล้ว" },
            ["TR"] = new[]{ "MAKERWORLD • GÜVENLİ GİRİŞ", "RESMÎ HTTPS: makerworld.com", "RESMÎ BAMBU LAB GİRİŞİ: bambulab.com", "GİRİŞ SAĞLAYICISI: ", "BİLİNMEYEN SİTE — ŞİFRE GİRMEDEN ÖNCE KONTROL EDİN:", "MakerWorld’e Bambu Lab hesabınızla giriş yapın. Şifre ve 2FA kodunu yalnızca resmî HTTPS sayfasına girin.", "Girişten sonra uygulama otomatik devam eder.", "GİRİŞİ KONTROL ET", "MakerWorld bekleniyor — {0} saatinde otomatik yeniden deneme. İlerleme kaydedildi." },
            ["VI"] = new[]{ "MAKERWORLD • ĐĂNG NHẬP AN TOÀN", "HTTPS CHÍNH THỨC: makerworld.com", "ĐĂNG NHẬP BAMBU LAB CHÍNH THỨC: bambulab.com", "NHÀ CUNG CẤP ĐĂNG NHẬP: ", "TRANG WEB LẠ — KIỂM TRA TRƯỚC KHI NHẬP MẬT KHẨU:", "Đăng nhập MakerWorld bằng tài khoản Bambu Lab. Chỉ nhập mật khẩu và mã 2FA trên trang HTTPS chính thức.", "Ứng dụng sẽ tự tiếp tục sau khi đăng nhập.", "KIỂM TRA ĐĂNG NHẬP", "Đang chờ MakerWorld — tự thử lại lúc {0}. Đã lưu tiến trình." },
            ["ID"] = new[]{ "MAKERWORLD • LOGIN AMAN", "HTTPS RESMI: makerworld.com", "LOGIN RESMI BAMBU LAB: bambulab.com", "PENYEDIA LOGIN: ", "SITUS TIDAK DIKENAL — PERIKSA SEBELUM MEMASUKKAN SANDI:", "Masuk ke MakerWorld dengan akun Bambu Lab. Masukkan kata sandi dan kode 2FA hanya di halaman HTTPS resmi.", "Aplikasi melanjutkan otomatis setelah login.", "PERIKSA LOGIN", "Menunggu MakerWorld — coba lagi otomatis pukul {0}. Progres tersimpan." }
        };
    }
}
