/*
 * Provides the app's dark WPF look and two goal-panel helpers. ObdazoUiSkin blends one accent
 * color at small fractions into near-black graphite bases for its backgrounds, border and hover
 * brushes, and picks dark or white text for the accent by its luminance. It also builds buttons
 * whose code-built template draws a rounded border that reacts to hover, press, keyboard focus and
 * disabled state. GoalEtaCalculator turns a remaining points amount and a daily pace into a whole
 * number of days and a target date, and refuses inputs that would not give a representable date.
 * GoalLocale returns goal-panel strings by language code and slot number, falling back to English.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MakerWorldMonitor
{
    /// <summary>
    /// Each instance builds its brushes once in the constructor, so the accent-dependent brushes
    /// are fixed for the life of the skin and a different accent needs a new instance.
    /// </summary>
    internal sealed class ObdazoUiSkin
    {
        internal Color AccentColor { get; }
        internal Brush Accent { get; }
        internal Brush Border { get; }
        internal Brush FrameBackground { get; }
        internal Brush ChromeBackground { get; }
        internal Brush SectionBackground { get; }
        internal Brush SubtleBackground { get; }
        internal Brush DarkAccent { get; }
        internal Brush HoverBackground { get; }
        internal Brush HoverBorder { get; }
        internal Brush OnAccent { get; }

        /// <summary>
        /// Looks up the theme's accent color through NotificationPalette.Accent and delegates to
        /// the Color constructor.
        /// </summary>
        internal ObdazoUiSkin(string theme) : this(NotificationPalette.Accent(theme))
        { }

        /// <summary>
        /// Text and Muted are fixed light greys that do not depend on the accent.
        /// </summary>
        internal Brush Text { get; } = New(Color.FromRgb(245, 245, 244));

        internal Brush Muted { get; } = New(Color.FromRgb(176, 178, 178));

        internal ObdazoUiSkin(Color accent)
        {
            AccentColor = accent;
            Accent = New(accent);

            // Low-chroma surfaces keep the user's accent identity while preserving
            // a neutral, high-contrast graphite interface.
            FrameBackground = New(Mix(Color.FromRgb(9, 13, 13), accent, 0.030));
            ChromeBackground = New(Mix(Color.FromRgb(12, 17, 17), accent, 0.042));
            SectionBackground = New(Mix(Color.FromRgb(14, 19, 19), accent, 0.045));
            SubtleBackground = New(Mix(Color.FromRgb(9, 14, 14), accent, 0.027));
            // DarkAccent is the default fill of non-primary buttons.
            DarkAccent = New(Mix(Color.FromRgb(13, 15, 15), accent, 0.130));
            // Border and the hover brushes take far more accent than the backgrounds. With a pure
            // red accent (255,0,0), Border is (36·0.7+255·0.3, 39·0.7, 40·0.7), which rounds to
            // (102,27,28).
            Border = New(Mix(Color.FromRgb(36, 39, 40), accent, 0.30));
            HoverBackground = New(Mix(Color.FromRgb(17, 21, 23), accent, 0.29));
            HoverBorder = New(Mix(Color.FromRgb(46, 47, 49), accent, 0.55));
            // Uses near-black text on accents whose relative luminance is at least 0.18, and white
            // otherwise. Pure red (0.2126) gets near-black; pure blue (0.0722) gets white.
            OnAccent = New(Luminance(accent) >= 0.18
                ? Color.FromRgb(2, 3, 4)
                : Colors.White);
        }

        /// <summary>
        /// Interpolates each channel linearly, so amount 0 returns a and 1 returns b. Each channel
        /// is rounded with Math.Round's default to-even rule, so 100.5 becomes 100 while 101.5
        /// becomes 102.
        /// </summary>
        internal static Color Mix(Color a, Color b, double amount)
        {
            byte M(byte x, byte y) => (byte)Math.Clamp(
                Math.Round(x * (1.0 - amount) + y * amount), 0, 255);
            // Clamping runs before M is first called, and M reads amount through the closure. So
            // an amount of 1.5 behaves as 1, and -0.2 behaves as 0.
            amount = Math.Clamp(amount, 0, 1);
            return Color.FromRgb(M(a.R, b.R), M(a.G, b.G), M(a.B, b.B));
        }

        /// <summary>
        /// Computes relative luminance in the sRGB/WCAG form: each channel is linearized, then
        /// weighted mostly toward green. Mid grey (128,128,128) linearizes to about 0.216 per
        /// channel, and since the weights sum to 1 it also gets dark text.
        /// </summary>
        private static double Luminance(Color c)
        {
            double C(byte x)
            {
                double v = x / 255.0;
                return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
            }
            return 0.2126 * C(c.R) + 0.7152 * C(c.G) + 0.0722 * C(c.B);
        }

        private static Brush New(Color c) => new SolidColorBrush(c);

        /// <summary>
        /// Builds a styled button. Primary puts OnAccent text on the accent fill. Close makes a
        /// compact, padding-free button with a size-22 accent glyph. All others use Text on
        /// DarkAccent.
        /// </summary>
        internal Button Button(string text, bool primary = false,
            double height = 42, bool close = false)
        {
            Button b = new Button
            {
                Content = text,
                Height = height,
                MinWidth = close ? 40 : 100,
                Padding = close ? new Thickness(0) : new Thickness(14, 0, 14, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FocusVisualStyle = null,
                FontWeight = FontWeights.SemiBold,
                FontSize = close ? 22 : 12.5,
                Foreground = primary ? OnAccent : close ? Accent : Text,
                Background = primary ? Accent : DarkAccent,
                BorderBrush = Border,
                BorderThickness = new Thickness(1)
            };

            // The template is built in code. Naming the Border PART_HoverSurface lets the triggers
            // below reach it through each Setter's target name.
            ControlTemplate template = new ControlTemplate(typeof(Button));
            FrameworkElementFactory surface = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));
            surface.Name = "PART_HoverSurface";
            surface.SetValue(System.Windows.Controls.Border.CornerRadiusProperty,
                new CornerRadius(close ? 11 : 12));
            // These TemplatedParent bindings carry the button's own Background, BorderBrush and
            // BorderThickness onto the border. Template trigger setters outrank these template
            // bindings, so hover, press and focus restyle the border while the button's own
            // properties stay as set.
            surface.SetBinding(System.Windows.Controls.Border.BackgroundProperty, new System.Windows.Data.Binding("Background")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            surface.SetBinding(System.Windows.Controls.Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            surface.SetBinding(System.Windows.Controls.Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            // Padding becomes the presenter's margin, so normal buttons keep 14 units between
            // label and border on each side, while close buttons keep none.
            content.SetBinding(FrameworkElement.MarginProperty,
                new System.Windows.Data.Binding("Padding")
                { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty,
                System.Windows.HorizontalAlignment.Center);
            content.SetValue(FrameworkElement.VerticalAlignmentProperty,
                System.Windows.VerticalAlignment.Center);
            // Lets an underscore in the text mark an access key instead of being drawn.
            content.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
            surface.AppendChild(content);
            template.VisualTree = surface;

            // Hover recolors the border's fill and edge. This trigger is added first, so the press
            // and focus triggers added after it win wherever they set the same property.
            Trigger hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            hover.Setters.Add(new Setter(System.Windows.Controls.Border.BackgroundProperty, HoverBackground,
                "PART_HoverSurface"));
            hover.Setters.Add(new Setter(System.Windows.Controls.Border.BorderBrushProperty, HoverBorder,
                "PART_HoverSurface"));
            hover.Setters.Add(new Setter(Control.ForegroundProperty, Text));
            template.Triggers.Add(hover);

            Trigger press = new Trigger
            {
                Property = System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty,
                Value = true
            };
            // While pressed, the fill becomes HoverBorder (55% accent) instead of HoverBackground
            // (29% accent).
            press.Setters.Add(new Setter(System.Windows.Controls.Border.BackgroundProperty,
                HoverBorder, "PART_HoverSurface"));
            template.Triggers.Add(press);

            Trigger focus = new Trigger
            {
                Property = UIElement.IsKeyboardFocusedProperty,
                Value = true
            };
            // FocusVisualStyle is cleared on the button, so this 2-unit HoverBorder edge is the
            // keyboard-focus cue.
            focus.Setters.Add(new Setter(System.Windows.Controls.Border.BorderBrushProperty,
                HoverBorder, "PART_HoverSurface"));
            focus.Setters.Add(new Setter(System.Windows.Controls.Border.BorderThicknessProperty,
                new Thickness(2), "PART_HoverSurface"));
            template.Triggers.Add(focus);

            Trigger disabled = new Trigger
            {
                Property = UIElement.IsEnabledProperty,
                Value = false
            };
            // Dims a disabled button to 45% opacity.
            disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
            disabled.Setters.Add(new Setter(FrameworkElement.CursorProperty,
                System.Windows.Input.Cursors.Arrow));
            template.Triggers.Add(disabled);

            b.Template = template;
            return b;
        }

        /// <summary>
        /// Installs a rounded clip that is rebuilt on every SizeChanged so it matches the current
        /// ActualWidth and ActualHeight. Nothing is clipped before the first size change. The
        /// handler is never detached, and each call adds another one.
        /// </summary>
        internal static void RoundClip(FrameworkElement frame, double radius)
        {
            frame.SizeChanged += (_, _) => frame.Clip = new RectangleGeometry(
                new Rect(0, 0, Math.Max(0, frame.ActualWidth),
                    Math.Max(0, frame.ActualHeight)), radius, radius);
        }
    }

    /// <summary>
    /// Estimates how many whole days reaching a goal takes at a constant daily pace: days =
    /// ceil(remaining / pace), and the target is the start date plus those days. For 250 remaining
    /// at 40 a day, 6.25 rounds up to 7 days.
    /// </summary>
    internal static class GoalEtaCalculator
    {
        internal static bool TryCalculate(DateTime startDay, decimal remaining,
            double dailyPace, out int days, out DateTime targetDay)
        {
            // Both outs are set before any early return, so on false the caller gets 0 days and
            // the start date with its time removed.
            days = 0;
            targetDay = startDay.Date;
            // A goal already met (remaining zero or below) returns false rather than 0 days. NaN,
            // infinite and paces of 0.01 or less are refused.
            if (remaining <= decimal.Zero || !double.IsFinite(dailyPace) ||
                dailyPace <= 0.01)
            { return false; }

            double raw = System.Math.Ceiling((double)remaining / dailyPace);
            // A tiny pace with a large remaining amount can exceed int.MaxValue, so that case is
            // refused before the cast.
            if (!double.IsFinite(raw) || raw <= 0 || raw > int.MaxValue) { return false; }

            DateTime start = startDay.Date;
            // Counts the days left until DateTime.MaxValue's date. A target beyond it would make
            // AddDays throw, so it is reported as no estimate.
            double available = (DateTime.MaxValue.Date - start).TotalDays;
            if (raw > available) { return false; }
            days = (int)raw;
            targetDay = start.AddDays(days);
            return true;
        }
    }

    internal static class GoalLocale
    {
        // Slot indices into each language row; 4 and 5 are read by number.
        internal const int Clear = 0, PointsToNext200Suffix = 1, ProgressToNext200Caption = 2, GoalSaveFailed = 3, AskClear = 6,
            AskClearDetail = 7, ConfirmClear = 8, Cancel = 9;

        /// <summary>
        /// Normalizes the code with ObdazoLocale.Normalize and uses the English row for unknown
        /// codes. A slot number outside the row returns an empty string.
        /// </summary>
        internal static string Text(string language, int key)
        {
            string code = ObdazoLocale.Normalize(language);
            if (!Values.TryGetValue(code, out string[]? values)) { values = Values["EN"]; }
            return key >= 0 && key < values.Length ? values[key] : "";
        }

        /// <summary>
        /// Each row lists its strings in slot order 0 to 9, so a new language must keep that order.
        /// A short row yields empty strings for its missing slots, not the English text.
        /// </summary>
        private static readonly Dictionary<string, string[]> Values = new Dictionary<string, string[]>(
            System.StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = new[] { "CLEAR GOAL", "pts to next €200", "PROGRESS TO NEXT €200",
                "Could not save the goal. No changes were committed.", "Set a goal to track your progress.",
                "ETA unavailable / outside date range", "Clear this goal?", "Your points and transaction history will not be changed.", "CLEAR", "CANCEL" },
            ["PL"] = new[] { "WYCZYŚĆ CEL", "pkt do kolejnej karty €200", "POSTĘP DO NASTĘPNEJ €200",
                "Nie udało się zapisać celu. Zmiany nie zostały zatwierdzone.", "Ustaw cel, aby śledzić swoje postępy.",
                "ETA niedostępna / poza zakresem dat", "Usunąć ustawiony cel?", "Punkty i historia transakcji pozostaną bez zmian.", "WYCZYŚĆ", "ANULUJ" },
            ["DE"] = new[] { "ZIEL LÖSCHEN", "Pkt. bis zur nächsten €200-Karte", "FORTSCHRITT BIS €200",
                "Ziel konnte nicht gespeichert werden.", "Setze ein Ziel, um deinen Fortschritt zu sehen.",
                "ETA nicht verfügbar / außerhalb des Datumsbereichs", "Ziel löschen?", "Punkte und Transaktionshistorie bleiben unverändert.", "LÖSCHEN", "ABBRECHEN" },
            ["FR"] = new[] { "EFFACER OBJECTIF", "pts avant la prochaine carte €200", "PROGRESSION VERS €200",
                "Impossible d’enregistrer l’objectif.", "Définissez un objectif pour suivre votre progression.",
                "Délai indisponible / hors plage", "Effacer cet objectif ?", "Les points et l’historique resteront inchangés.", "EFFACER", "ANNULER" },
            ["ES"] = new[] { "BORRAR META", "pts para la próxima tarjeta de €200", "PROGRESO HACIA €200",
                "No se pudo guardar la meta.", "Establece una meta para seguir tu progreso.",
                "Fecha estimada no disponible", "¿Borrar esta meta?", "Tus puntos e historial no cambiarán.", "BORRAR", "CANCELAR" },
            ["IT"] = new[] { "CANCELLA OBIETTIVO", "punti alla prossima carta €200", "PROGRESSO VERSO €200",
                "Impossibile salvare l’obiettivo.", "Imposta un obiettivo per seguire i progressi.",
                "Data stimata non disponibile", "Cancellare l’obiettivo?", "Punti e storico resteranno invariati.", "CANCELLA", "ANNULLA" },
            ["NL"] = new[] { "DOEL WISSEN", "punten tot volgende €200-kaart", "VOORTGANG NAAR €200",
                "Doel kon niet worden opgeslagen.", "Stel een doel in om voortgang te volgen.",
                "ETA niet beschikbaar", "Doel wissen?", "Punten en geschiedenis blijven behouden.", "WISSEN", "ANNULEREN" },
            ["SV"] = new[] { "RENSA MÅL", "poäng till nästa €200-kort", "FRAMSTEG MOT €200",
                "Målet kunde inte sparas.", "Ange ett mål för att följa utvecklingen.", "Beräknat datum saknas",
                "Rensa målet?", "Poäng och historik ändras inte.", "RENSA", "AVBRYT" },
            ["HU"] = new[] { "CÉL TÖRLÉSE", "pont a következő €200 kártyáig", "HALADÁS €200 FELÉ",
                "A célt nem sikerült menteni.", "Állíts be célt a haladás követéséhez.",
                "Becsült dátum nem érhető el", "Törli a célt?", "A pontok és az előzmények megmaradnak.", "TÖRLÉS", "MÉGSE" },
            ["PT-BR"] = new[] { "LIMPAR META", "pontos até próximo cartão €200", "PROGRESSO ATÉ €200",
                "Não foi possível salvar a meta.", "Defina uma meta para acompanhar o progresso.",
                "Previsão indisponível", "Limpar esta meta?", "Seus pontos e histórico serão preservados.", "LIMPAR", "CANCELAR" },
            ["RU"] = new[] { "СБРОСИТЬ ЦЕЛЬ", "очков до следующей карты €200", "ПРОГРЕСС ДО €200",
                "Не удалось сохранить цель.", "Установите цель для отслеживания прогресса.",
                "Прогноз недоступен", "Удалить цель?", "Очки и история останутся без изменений.", "УДАЛИТЬ", "ОТМЕНА" },
            ["JA"] = new[] { "目標をクリア", "次の€200カードまでのポイント", "次の€200までの進捗",
                "目標を保存できませんでした。", "進捗を追跡するため目標を設定します。",
                "到達予定日を計算できません", "目標を削除しますか？", "ポイントと履歴は変更されません。", "削除", "キャンセル" },
            ["KO"] = new[] { "목표 지우기", "다음 €200 카드까지 포인트", "다음 €200까지 진행률",
                "목표를 저장하지 못했습니다.", "진행 상황을 보려면 목표를 설정하세요.",
                "예상 날짜를 계산할 수 없음", "목표를 지울까요?", "포인트와 거래 기록은 변경되지 않습니다.", "지우기", "취소" },
            ["ZH-CN"] = new[] { "清除目标", "距离下一张€200卡的积分", "下一张€200卡进度",
                "无法保存目标。", "设定目标以跟踪进度。", "预计日期不可用",
                "清除目标？", "积分和交易记录保持不变。", "清除", "取消" },
            ["ZH-TW"] = new[] { "清除目標", "距離下一張€200卡的點數", "下一張€200卡進度",
                "無法儲存目標。", "設定目標以追蹤進度。", "預估日期無法使用",
                "清除目標？", "點數及交易記錄不會改變。", "清除", "取消" },
            ["CS"] = new[] { "SMAZAT CÍL", "bodů do další karty €200", "POSTUP K €200",
                "Cíl nelze uložit.", "Nastavte cíl a sledujte svůj pokrok.",
                "Odhad data není dostupný", "Smazat cíl?", "Body a historie zůstanou beze změny.", "SMAZAT", "ZRUŠIT" },
            ["UK"] = new[] { "ОЧИСТИТИ ЦІЛЬ", "балів до наступної картки €200", "ПРОГРЕС ДО €200",
                "Не вдалося зберегти ціль.", "Встановіть ціль для відстеження прогресу.",
                "Прогноз недоступний", "Видалити ціль?", "Бали та історія залишаться без змін.", "ВИДАЛИТИ", "СКАСУВАТИ" },
            ["EL"] = new[] { "ΕΚΚΑΘΑΡΙΣΗ ΣΤΟΧΟΥ", "πόντοι έως την επόμενη κάρτα €200", "ΠΡΟΟΔΟΣ ΓΙΑ €200",
                "Δεν ήταν δυνατή η αποθήκευση του στόχου.", "Ορίστε στόχο για παρακολούθηση προόδου.",
                "Η εκτίμηση δεν είναι διαθέσιμη", "Διαγραφή στόχου;", "Οι πόντοι και το ιστορικό δεν αλλάζουν.", "ΔΙΑΓΡΑΦΗ", "ΑΚΥΡΟ" },
            ["RO"] = new[] { "ȘTERGE ȚINTA", "puncte până la următorul card €200", "PROGRES SPRE €200",
                "Ținta nu a putut fi salvată.", "Setați o țintă pentru a urmări progresul.",
                "Estimarea nu este disponibilă", "Ștergeți ținta?", "Punctele și istoricul nu se modifică.", "ȘTERGE", "ANULEAZĂ" },
            ["TH"] = new[] { "ล้างเป้าหมาย", "แต้มถึงบัตร €200 ถัดไป", "ความคืบหน้าถึง €200",
                "บันทึกเป้าหมายไม่สำเร็จ", "กำหนดเป้าหมายเพื่อติดตามความคืบหน้า",
                "ไม่สามารถประมาณวันที่ได้", "ล้างเป้าหมายหรือไม่?", "แต้มและประวัติจะไม่เปลี่ยนแปลง", "ล้าง", "ยกเลิก" },
            ["TR"] = new[] { "HEDEFİ TEMİZLE", "sonraki €200 karta kalan puan", "€200 İÇİN İLERLEME",
                "Hedef kaydedilemedi.", "İlerlemeyi izlemek için hedef belirleyin.",
                "Tahmini tarih kullanılamıyor", "Hedefi temizle?", "Puanlar ve geçmiş değişmeyecek.", "TEMİZLE", "İPTAL" },
            ["VI"] = new[] { "XÓA MỤC TIÊU", "điểm đến thẻ €200 tiếp theo", "TIẾN ĐỘ ĐẾN €200",
                "Không thể lưu mục tiêu.", "Đặt mục tiêu để theo dõi tiến độ.",
                "Không thể ước tính thời gian", "Xóa mục tiêu?", "Điểm và lịch sử không thay đổi.", "XÓA", "HỦY" },
            ["ID"] = new[] { "HAPUS TARGET", "poin ke kartu €200 berikutnya", "PROGRES KE €200",
                "Target tidak dapat disimpan.", "Atur target untuk melacak kemajuan.",
                "Estimasi tanggal tidak tersedia", "Hapus target?", "Poin dan riwayat tetap tidak berubah.", "HAPUS", "BATAL" }
        };
    }
}
