// Welcome/onboarding locales.
using System;
using System.Collections.Generic;

namespace MakerWorldMonitor
{
    /// <summary>
    /// Supplies the three strings of the welcome and onboarding screen in the selected language. It
    /// uses the same lookup scheme as the sign-in locale: a key list fixes each string's index, and
    /// a per-language array holds the strings in that order. Adding a welcome string means
    /// appending a key and adding the translation at that index in every language array.
    /// </summary>
    internal static class WelcomeLocale
    {
        /// <summary>
        /// Index order for every array in Words: WELCOME_TITLE is 0, WELCOME_STEPS is 1 and
        /// WELCOME_ACTION is 2. Reordering these without reordering every language array swaps the
        /// title, steps and button label on screen.
        /// </summary>
        private static readonly string[] Keys = { "WELCOME_TITLE", "WELCOME_STEPS", "WELCOME_ACTION" };

        /// <summary>
        /// Returns the welcome string for a key and language. For example, Text(lang,
        /// "WELCOME_ACTION") finds index 2. A code that the comparer matches to "PL" yields
        /// "ROZPOCZNIJ LOGOWANIE", and any code without its own entry yields "START LOGIN" from the
        /// EN array.
        /// </summary>
        internal static string Text(string language, string key)
        {
            // The key match is case-sensitive and ordinal. "welcome_title" is not found, even
            // though language codes are matched without regard to case.
            int index = Array.IndexOf(Keys, key);
            // A key that is not in Keys, including null, is handed back as is. The screen then
            // shows the raw key name instead of failing.
            if (index < 0) return key;
            // The language argument is normalized by the shared ObdazoLocale helper, so the codes
            // in Words must use the same spelling that helper produces. The comparer below absorbs
            // only case.
            string code = ObdazoLocale.Normalize(language);
            // Every code without its own array, including unrecognized ones, falls back to
            // English. The EN entry must therefore exist and hold all three strings, or lookups
            // for unsupported languages throw.
            if (!Words.TryGetValue(code, out string[] values)) values = Words["EN"];
            // The WELCOME_STEPS strings carry embedded \n line breaks, including a blank line
            // before the closing note about saved history. They depend on the displaying control
            // honoring newlines. The returned string is used as is, with no placeholders to
            // format.
            return values[index];
        }

        /// <summary>
        /// Welcome text per language, keyed by normalized code and compared without regard to case.
        /// Each array holds exactly the title, the numbered steps text and the action button label,
        /// in Keys order. Entries are assigned through the indexer, so a repeated code overwrites
        /// the earlier one without any error.
        /// </summary>
        private static readonly Dictionary<string, string[]> Words = new(StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = new[]{ "CONNECT YOUR MAKERWORLD ACCOUNT", "1. On MakerWorld, click Log In. If asked, sign in securely with your Bambu Lab account (and complete 2FA).\n2. After returning to MakerWorld, click your avatar at the top right.\n3. Click your username to open YOUR creator profile.\n4. LandeRen then starts syncing.\n\nYour saved history will not be deleted.", "START LOGIN" },
            ["PL"] = new[]{ "POŁĄCZ KONTO MAKERWORLD", "1. Na stronie MakerWorld kliknij Zaloguj się. W razie potrzeby zaloguj się przez Bambu Lab i potwierdź 2FA.\n2. Po powrocie do MakerWorld kliknij swój awatar w prawym górnym rogu.\n3. Kliknij swoją nazwę użytkownika, aby otworzyć WŁASNY profil twórcy.\n4. LandeRen automatycznie rozpocznie synchronizację.\n\nZapisana historia nie zostanie usunięta.", "ROZPOCZNIJ LOGOWANIE" },
            ["DE"] = new[]{ "MAKERWORLD-KONTO VERBINDEN", "1. Klicke auf MakerWorld auf Anmelden. Melde dich bei Bedarf sicher über dein Bambu-Lab-Konto an (mit 2FA).\n2. Klicke nach der Rückkehr zu MakerWorld oben rechts auf deinen Avatar.\n3. Klicke auf deinen Benutzernamen, um DEIN Creator-Profil zu öffnen.\n4. LandeRen startet die Synchronisierung automatisch.\n\nDein gespeicherter Verlauf wird nicht gelöscht.", "ANMELDUNG STARTEN" },
            ["FR"] = new[]{ "CONNECTER VOTRE COMPTE MAKERWORLD", "1. Sur MakerWorld, cliquez sur Connexion. Si nécessaire, connectez-vous avec votre compte Bambu Lab et validez la double authentification.\n2. De retour sur MakerWorld, cliquez sur votre avatar en haut à droite.\n3. Cliquez sur votre nom d’utilisateur pour ouvrir VOTRE profil de créateur.\n4. LandeRen lance alors la synchronisation.\n\nVotre historique enregistré sera conservé.", "COMMENCER LA CONNEXION" },
            ["ES"] = new[]{ "CONECTAR TU CUENTA MAKERWORLD", "1. En MakerWorld, pulsa Iniciar sesión. Si se solicita, accede con tu cuenta de Bambu Lab y completa la verificación en dos pasos.\n2. Al volver a MakerWorld, pulsa tu avatar arriba a la derecha.\n3. Pulsa tu nombre de usuario para abrir TU perfil de creador.\n4. LandeRen iniciará la sincronización.\n\nTu historial guardado se conservará.", "INICIAR SESIÓN" },
            ["IT"] = new[]{ "COLLEGA IL TUO ACCOUNT MAKERWORLD", "1. Su MakerWorld fai clic su Accedi. Se richiesto, usa il tuo account Bambu Lab e completa la verifica a due fattori.\n2. Tornato su MakerWorld, fai clic sul tuo avatar in alto a destra.\n3. Fai clic sul tuo nome utente per aprire il TUO profilo creatore.\n4. LandeRen inizierà la sincronizzazione.\n\nLa cronologia salvata verrà conservata.", "AVVIA ACCESSO" },
            ["NL"] = new[]{ "VERBIND JE MAKERWORLD-ACCOUNT", "1. Klik op MakerWorld op Inloggen. Meld je indien nodig aan met je Bambu Lab-account en voltooi 2FA.\n2. Klik na terugkeer naar MakerWorld rechtsboven op je avatar.\n3. Klik op je gebruikersnaam om JE eigen makersprofiel te openen.\n4. LandeRen begint met synchroniseren.\n\nJe opgeslagen geschiedenis blijft bewaard.", "INLOGGEN STARTEN" },
            ["SV"] = new[]{ "ANSLUT DITT MAKERWORLD-KONTO", "1. Klicka på Logga in på MakerWorld. Logga vid behov in med ditt Bambu Lab-konto och slutför tvåfaktorsverifieringen.\n2. Klicka på din avatar uppe till höger när du återvänder till MakerWorld.\n3. Klicka på ditt användarnamn för att öppna DIN skaparprofil.\n4. LandeRen startar synkroniseringen.\n\nDin sparade historik behålls.", "STARTA INLOGGNING" },
            ["HU"] = new[]{ "MAKERWORLD-FIÓK CSATLAKOZTATÁSA", "1. A MakerWorld oldalon kattints a Bejelentkezés gombra. Szükség esetén jelentkezz be a Bambu Lab-fiókoddal, és végezd el a kétlépcsős hitelesítést.\n2. A MakerWorldre visszatérve kattints a jobb felső sarokban az avatarodra.\n3. Kattints a felhasználónevedre a SAJÁT alkotói profilod megnyitásához.\n4. A LandeRen elindítja a szinkronizálást.\n\nA mentett előzményeid megmaradnak.", "BEJELENTKEZÉS INDÍTÁSA" },
            ["PT-BR"] = new[]{ "CONECTAR SUA CONTA MAKERWORLD", "1. No MakerWorld, clique em Entrar. Se necessário, acesse com sua conta Bambu Lab e conclua a verificação em duas etapas.\n2. Ao voltar ao MakerWorld, clique no seu avatar no canto superior direito.\n3. Clique no seu nome de usuário para abrir SEU perfil de criador.\n4. O LandeRen iniciará a sincronização.\n\nSeu histórico salvo será preservado.", "INICIAR LOGIN" },
            ["RU"] = new[]{ "ПОДКЛЮЧИТЬ УЧЁТНУЮ ЗАПИСЬ MAKERWORLD", "1. На MakerWorld нажмите «Войти». При необходимости войдите через учётную запись Bambu Lab и пройдите двухфакторную проверку.\n2. Вернувшись на MakerWorld, нажмите на аватар справа вверху.\n3. Нажмите на своё имя пользователя, чтобы открыть СВОЙ профиль автора.\n4. LandeRen начнёт синхронизацию.\n\nСохранённая история останется без изменений.", "НАЧАТЬ ВХОД" },
            ["JA"] = new[]{ "MAKERWORLD アカウントを接続", "1. MakerWorld で「ログイン」をクリックします。必要に応じて Bambu Lab アカウントでログインし、二段階認証を完了します。\n2. MakerWorld に戻ったら、右上のアバターをクリックします。\n3. ユーザー名をクリックして、自分のクリエイタープロフィールを開きます。\n4. LandeRen が同期を開始します。\n\n保存済みの履歴は削除されません。", "ログインを開始" },
            ["KO"] = new[]{ "MAKERWORLD 계정 연결", "1. MakerWorld에서 로그인을 누르세요. 필요한 경우 Bambu Lab 계정으로 로그인하고 2단계 인증을 완료하세요.\n2. MakerWorld로 돌아오면 오른쪽 위의 아바타를 누르세요.\n3. 사용자 이름을 눌러 본인의 크리에이터 프로필을 여세요.\n4. LandeRen가 동기화를 시작합니다.\n\n저장된 기록은 삭제되지 않습니다.", "로그인 시작" },
            ["ZH-CN"] = new[]{ "连接 MAKERWORLD 账户", "1. 在 MakerWorld 点击登录。如有需要，使用 Bambu Lab 账户登录并完成双重验证。\n2. 返回 MakerWorld 后，点击右上角的头像。\n3. 点击用户名，打开您自己的创作者主页。\n4. LandeRen 将开始同步。\n\n已保存的历史记录不会被删除。", "开始登录" },
            ["ZH-TW"] = new[]{ "連接 MAKERWORLD 帳號", "1. 在 MakerWorld 點擊登入。如有需要，使用 Bambu Lab 帳號登入並完成雙重驗證。\n2. 返回 MakerWorld 後，點擊右上角的頭像。\n3. 點擊使用者名稱，開啟您自己的創作者個人頁面。\n4. LandeRen 將開始同步。\n\n已儲存的歷史記錄不會被刪除。", "開始登入" },
            ["CS"] = new[]{ "PŘIPOJIT ÚČET MAKERWORLD", "1. Na MakerWorld klikněte na Přihlásit se. V případě potřeby použijte účet Bambu Lab a dokončete dvoufázové ověření.\n2. Po návratu na MakerWorld klikněte vpravo nahoře na svůj avatar.\n3. Klikněte na své uživatelské jméno a otevřete SVŮJ profil tvůrce.\n4. LandeRen zahájí synchronizaci.\n\nUložená historie zůstane zachována.", "SPUSTIT PŘIHLÁŠENÍ" },
            ["UK"] = new[]{ "ПІДКЛЮЧИТИ ОБЛІКОВИЙ ЗАПИС MAKERWORLD", "1. На MakerWorld натисніть «Увійти». За потреби увійдіть через Bambu Lab і пройдіть двофакторну перевірку.\n2. Повернувшись на MakerWorld, натисніть на аватар угорі праворуч.\n3. Натисніть своє ім’я користувача, щоб відкрити ВЛАСНИЙ профіль автора.\n4. LandeRen розпочне синхронізацію.\n\nЗбережена історія залишиться без змін.", "ПОЧАТИ ВХІД" },
            ["EL"] = new[]{ "ΣΥΝΔΕΣΗ ΛΟΓΑΡΙΑΣΜΟΥ MAKERWORLD", "1. Στο MakerWorld πατήστε Σύνδεση. Αν χρειαστεί, συνδεθείτε με τον λογαριασμό Bambu Lab και ολοκληρώστε την επαλήθευση δύο παραγόντων.\n2. Μόλις επιστρέψετε στο MakerWorld, πατήστε το avatar πάνω δεξιά.\n3. Πατήστε το όνομα χρήστη για να ανοίξετε το ΔΙΚΟ ΣΑΣ προφίλ δημιουργού.\n4. Το LandeRen θα ξεκινήσει τον συγχρονισμό.\n\nΤο αποθηκευμένο ιστορικό σας διατηρείται.", "ΕΝΑΡΞΗ ΣΥΝΔΕΣΗΣ" },
            ["RO"] = new[]{ "CONECTEAZĂ CONTUL MAKERWORLD", "1. Pe MakerWorld, apasă Autentificare. Dacă este necesar, folosește contul Bambu Lab și finalizează verificarea în doi pași.\n2. La revenirea pe MakerWorld, apasă avatarul din dreapta sus.\n3. Apasă numele tău de utilizator pentru a deschide propriul profil de creator.\n4. LandeRen va începe sincronizarea.\n\nIstoricul salvat va fi păstrat.", "ÎNCEPE AUTENTIFICAREA" },
            ["TH"] = new[]{ "เชื่อมต่อบัญชี MAKERWORLD", "1. บน MakerWorld ให้กดเข้าสู่ระบบ หากจำเป็นให้ใช้บัญชี Bambu Lab และยืนยันตัวตนสองขั้นตอน\n2. เมื่อกลับไปที่ MakerWorld ให้กดรูปโปรไฟล์ที่มุมขวาบน\n3. กดชื่อผู้ใช้เพื่อเปิดหน้าโปรไฟล์ผู้สร้างของคุณเอง\n4. LandeRen จะเริ่มซิงค์ข้อมูล\n\nประวัติที่บันทึกไว้จะไม่ถูกลบ", "เริ่มเข้าสู่ระบบ" },
            ["TR"] = new[]{ "MAKERWORLD HESABINI BAĞLA", "1. MakerWorld’de Giriş Yap’a tıkla. Gerekirse Bambu Lab hesabınla giriş yap ve iki aşamalı doğrulamayı tamamla.\n2. MakerWorld’e döndüğünde sağ üstteki avatarına tıkla.\n3. KENDİ içerik üretici profilini açmak için kullanıcı adına tıkla.\n4. LandeRen senkronizasyonu başlatacak.\n\nKaydedilmiş geçmişin korunacak.", "GİRİŞİ BAŞLAT" },
            ["VI"] = new[]{ "KẾT NỐI TÀI KHOẢN MAKERWORLD", "1. Trên MakerWorld, nhấn Đăng nhập. Nếu được yêu cầu, dùng tài khoản Bambu Lab và hoàn tất xác thực hai bước.\n2. Khi quay lại MakerWorld, nhấn ảnh đại diện ở góc trên bên phải.\n3. Nhấn tên người dùng để mở hồ sơ người sáng tạo của CHÍNH BẠN.\n4. LandeRen sẽ bắt đầu đồng bộ.\n\nLịch sử đã lưu sẽ được giữ nguyên.", "BẮT ĐẦU ĐĂNG NHẬP" },
            ["ID"] = new[]{ "HUBUNGKAN AKUN MAKERWORLD", "1. Di MakerWorld, klik Masuk. Jika diminta, gunakan akun Bambu Lab dan selesaikan verifikasi dua langkah.\n2. Setelah kembali ke MakerWorld, klik avatar di kanan atas.\n3. Klik nama pengguna untuk membuka profil kreator MILIK ANDA.\n4. LandeRen akan memulai sinkronisasi.\n\nRiwayat tersimpan tidak akan dihapus.", "MULAI LOGIN" }
        };
    }
}
