/*
 * Turns one rendered points-history line into a stable identity string, or returns null when the
 * line can't be tied to exactly one known wording. Read splits the line into wall time, body and
 * signed amount with ReceiptParts. It checks the wall time against the caller's value and the
 * amount label through LabelAgrees. It then runs every template whose prefix starts with the
 * body's first character. MakeTemplates builds the templates once from localized format strings
 * and compiles each into an anchored regular expression. Read returns the JSON-encoded reading
 * only when all matches agree, with a separate fallback for profile rewards read without a known
 * profile name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MakerWorldMonitor;

/// <summary>
/// All members are static. The template table and its first-character index are built once during
/// type initialization. Any exception while building them, such as one from a format with no
/// leading text, surfaces as a TypeInitializationException on first use of the class.
/// </summary>
internal static class ReceiptIdentity
{
    /// <summary>
    /// Extra sentence appended to the English daily-incentive format for weighted rewards. It has
    /// no placeholders, so the constructor escapes it and matches it character for character. It
    /// follows the final period of the base format directly, with no separator added.
    /// </summary>
    private const string WeightedEN = "Because it has resonated with users for its visual appeal, experiential enjoyment, or functional practicality, we've applied extra weighting to its points. Keep creating models like this to earn more rewards.";
    /// <summary>
    /// Polish counterpart, appended the same way but starting with its own space. Any change to the
    /// page's wording stops weighted lines in this language from matching, since every character is
    /// literal.
    /// </summary>
    private const string WeightedPL = " Ponieważ spodobał się użytkownikom ze względu na atrakcyjny wygląd, przyjemność z użytkowania lub praktyczne zastosowanie, przyznaliśmy mu dodatkowy mnożnik punktów. Twórz kolejne takie modele, aby zdobywać więcej nagród.";

    /// <summary>One known wording of a points-history entry, compiled to an anchored pattern.</summary>
    private sealed class Template
    {
        /// <summary>
        /// Event is the entry type written first into the identity. Kind is the category Read
        /// reports through its out parameter. Prefix is the literal text before the first
        /// placeholder, used for the first-character index and the ordinal StartsWith check.
        /// SiteSuffix is the exact " (CN label)" text a separate type column may carry after the
        /// title.
        /// </summary>
        internal readonly string Event, Kind, Prefix, SiteSuffix;
        /// <summary>
        /// Marks wordings that only occur with a negative amount. Read skips a template whenever
        /// this flag disagrees with the sign of the amount it was given.
        /// </summary>
        internal readonly bool Expense;
        /// <summary>
        /// Compiled once per template and anchored at both ends, so a body with any extra text
        /// before or after the known wording does not match.
        /// </summary>
        internal readonly Regex Pattern;
        /// <summary>
        /// Placeholders are lower-case words in braces. {site} becomes an optional " (CN label)"
        /// group, accepting "Site" or "Strona" when no label is given. {date} becomes yyyy-MM-dd
        /// digits and {actor} an "@" handle without whitespace. {model}, {profile} and {detail}
        /// become lazy groups that take the shortest text letting the rest of the anchored pattern
        /// match. All other text is escaped and matched literally.
        /// </summary>
        internal Template(string type, string kind, bool expense, string format, string siteLabel = "")
        {
            Event = type;
            Kind = kind;
            Expense = expense;
            // Text before the first brace, e.g. "Received a boost" for "Received a boost{site}
            // Your model ...", which is also the title a type column shows. A format with no brace
            // at all keeps its whole text. A format starting with "{" would give an empty Prefix,
            // which the index reads with Prefix[0], so every format must open with literal text.
            Prefix = format.Split('{')[0];
            // Built even when siteLabel is empty, giving " (CN )". Read compares against that
            // exact value to recognise templates created without a label.
            SiteSuffix = $" (CN {siteLabel})";
            // \A pins the pattern to the very start of the body, independent of any multiline
            // option.
            var escaped = new StringBuilder(@"\A");
            // Splitting on a capturing group keeps each placeholder as its own element between the
            // literal pieces. For example, "Redeemed {detail}." becomes "Redeemed ", "{detail}"
            // and ".". When a placeholder ends the format, the last piece is an empty string,
            // which escapes to nothing.
            foreach (var literal in Regex.Split(format, @"(\{[a-z]+\})"))
                escaped.Append(literal switch
                {
                    "{site}" when siteLabel.Length != 0 => @"(?<site> \(CN " + Regex.Escape(siteLabel) + @"\))?",
                    "{site}" => @"(?<site> \(CN (?:Site|Strona)\))?",
                    "{date}" => @"(?<date>[0-9]{4}-[0-9]{2}-[0-9]{2})",
                    "{actor}" => @"(?<actor>@\S+)",
                    "{model}" => "(?<model>.+?)",
                    "{profile}" => "(?<profile>.+?)",
                    "{detail}" => "(?<detail>.+?)",
                    _ => Regex.Escape(literal),
                });
            // CultureInvariant keeps matching independent of the current culture. The 100 ms
            // timeout bounds backtracking over the several lazy groups, and Read turns a timeout
            // into a null result for the whole line.
            Pattern = new Regex(escaped.Append(@"\z").ToString(), RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
        }
    }

    /// <summary>
    /// Must be initialized first. Static field initializers run in textual order, and
    /// ByFirstCharacter reads this array, so moving this field below it would leave the array null
    /// during initialization.
    /// </summary>
    private static readonly Template[] Templates = MakeTemplates();
    /// <summary>
    /// Maps the first character of each template's prefix to the templates sharing it, in their
    /// original order. Read therefore only tries the small set that could start the body. For
    /// example, "Received a boost", "Redemption", "Removed from Exclusive Program", "Riscatto" and
    /// "Recibió un impulso" all land under "R".
    /// </summary>
    private static readonly Dictionary<char, Template[]> ByFirstCharacter = Templates.GroupBy(template => template.Prefix[0])
        .ToDictionary(group => group.Key, group => group.ToArray());
    /// <summary>
    /// Formats for the wall group: slash or dash dates, with or without seconds. Each format uses
    /// one separator throughout, so a label mixing "/" and "-" passes ReceiptParts but fails
    /// parsing in Read.
    /// </summary>
    private static readonly string[] WallFormats = ["yyyy/MM/dd HH:mm", "yyyy-MM-dd HH:mm",
        "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss"];
    /// <summary>
    /// Splits a line into wall time, body and amount label. The amount must start with "+", "-" or
    /// the U+2212 minus sign, optionally followed by spaces, then a digit. It may continue with
    /// digits, dots, commas, spaces, apostrophes, the typographic apostrophe, and no-break, thin
    /// and narrow no-break spaces. NonBacktracking keeps matching time linear in the line length.
    /// </summary>
    private static readonly Regex ReceiptParts = new(
        @"\A(?<wall>\d{4}[/-]\d{2}[/-]\d{2} \d{2}:\d{2}(?::\d{2})?) (?<body>.+) (?<amount>[+\-−] *[0-9][0-9., '\u00a0\u2009\u202f’]*)\z",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);
    /// <summary>
    /// Matches any run of whitespace, including no-break and thin spaces. Names and labels are
    /// compared after collapsing each run to one ASCII space.
    /// </summary>
    private static readonly Regex RenderedWhitespace = new(@"\s+");

    /// <summary>Reads a rendered points-history line and returns its identity
    /// (<tt>receipt-v1:</tt> + JSON array), or <b>null</b> when no known wording matches
    /// unambiguously.</summary>
    internal static string Read(string raw, string model, decimal amount, DateTime wall, out string kind,
        string typeColumn = null, string profile = null)
    {
        // Early rejections leave kind null.
        kind = null;
        // Lines outside 20..8192 characters are rejected before any regex runs. A zero amount is
        // rejected too, since its sign could not pick between income and expense templates, or
        // between "+" and "-" in LabelAgrees.
        if (raw.Length is < 20 or > 8192 || amount == decimal.Zero) return null;
        var parts = ReceiptParts.Match(raw);
        if (!parts.Success) return null;
        // The parsed wall time must equal the caller's wall. DateTime equality compares ticks and
        // ignores Kind. The parse has whole-minute or whole-second precision, so a wall with
        // milliseconds never matches. A label without seconds only matches a wall whose seconds
        // are zero. The amount label is then checked against the exact decimal.
        if (!DateTime.TryParseExact(parts.Groups["wall"].Value, WallFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed) || parsed != wall
            || !LabelAgrees(parts.Groups["amount"].Value, amount)) return null;
        // The pattern requires at least one character in the body group, so body[0] below is
        // always in range.
        var body = parts.Groups["body"].Value;
        // No template begins with this character, so nothing can match.
        if (!ByFirstCharacter.TryGetValue(body[0], out var candidates)) return null;
        // canonical holds the agreed reading of ordinary matches. unnamedProfile and
        // unnamedProfileKind hold readings of the "profile" and "donated-profile" templates when
        // the caller passed an empty profile. These are kept aside so they only win when nothing
        // else matched.
        string canonical = null, unnamedProfile = null, unnamedProfileKind = null;
        bool unnamedProfileConflict = false;
        // Every candidate is tried rather than stopping at the first match, so two wordings that
        // read the same body differently are caught as ambiguous.
        foreach (var template in candidates)
        {
            // Expense templates need a negative amount and the rest a positive one. A positive
            // "Redemption Declined ..." line also starts with "Redemption", the prefix of the
            // redeemed templates, but those are expense templates and are skipped here. The
            // ordinal StartsWith is a cheap test before the regex runs.
            if (template.Expense != (amount < decimal.Zero) || !body.StartsWith(template.Prefix, StringComparison.Ordinal)) continue;
            // With a type column, templates whose SiteSuffix is " (CN )" are skipped, which leaves
            // only those built with a site label. The column must equal the template's title alone
            // or the title plus its suffix, e.g. "Received a boost" or "Received a boost (CN
            // Site)".
            if (typeColumn != null
                && (template.SiteSuffix == " (CN )"
                    || typeColumn != template.Prefix && typeColumn != template.Prefix + template.SiteSuffix))
                continue;
            Match m;
            // A timeout abandons the whole line rather than skipping this template, so the result
            // never rests on a partial set of candidates.
            try { m = template.Pattern.Match(body); } catch (RegexMatchTimeoutException) { return null; }
            // The captured model must equal the caller's model with whitespace runs collapsed to
            // one space and the ends trimmed. Templates without {model} give an empty group value,
            // so they only match when model is empty or only whitespace. model itself must not be
            // null, since Regex.Replace throws on null input.
            if (!m.Success || m.Groups["model"].Value
                           != RenderedWhitespace.Replace(model, " ").Trim()) continue;
            // A non-empty profile pins the {profile} group in the same way, and templates without
            // {profile} are then skipped because their group value is empty. With a null or empty
            // profile the group isn't checked, so the split between the lazy model and profile
            // groups rests on the model comparison alone.
            if (!string.IsNullOrEmpty(profile)
                && m.Groups["profile"].Value != RenderedWhitespace.Replace(profile, " ").Trim()) continue;
            // The identity is a nine-element JSON string array: event, "CN" when the optional site
            // group matched, wall as yyyy-MM-ddTHH:mm:ss, amount in G29 invariant form, the
            // caller's model as passed (not collapsed), then the profile, actor, date and detail
            // captures. Captures are empty when the template lacks them. G29 drops trailing zeros,
            // so 12.50 and 12.5 both give "12.5".
            var reading = "receipt-v1:" + JsonSerializer.Serialize(new[]
            {
                template.Event, m.Groups["site"].Success ? "CN" : "",
                wall.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
                amount.ToString("G29", CultureInfo.InvariantCulture), model, m.Groups["profile"].Value,
                m.Groups["actor"].Value, m.Groups["date"].Value, m.Groups["detail"].Value,
            });
            // Only an explicitly empty profile, not null, sends "profile" and "donated-profile"
            // readings to the fallback. Differing fallback readings set a flag instead of failing
            // at once, because an ordinary match can still override them.
            if (profile == "" && template.Event is "profile" or "donated-profile")
            {
                if (unnamedProfile != null && unnamedProfile != reading)
                    unnamedProfileConflict = true;
                unnamedProfile = reading;
                unnamedProfileKind = template.Kind;
                continue;
            }
            // Two ordinary matches with different readings make the line ambiguous, so kind is
            // cleared and null returned. Identical readings don't conflict. A "Received a boost
            // (CN Site) ..." body matches both the unlabelled English template and the one
            // labelled "Site", and both produce the same array.
            if (canonical != null && canonical != reading) { kind = null; return null; }
            canonical = reading; kind = template.Kind;
        }
        // An ordinary match wins over any fallback reading. With no ordinary match, conflicting
        // fallback readings give null. kind is still null at that point, because it is only set
        // together with canonical.
        if (canonical != null || unnamedProfileConflict) return canonical;
        // Otherwise the single fallback reading is returned with its kind, or null when no
        // template matched at all.
        kind = unnamedProfileKind;
        return unnamedProfile;
    }

    /// <summary>Checks that the rendered amount label denotes exactly <paramref name="exact"/>,
    /// whichever decimal and thousands separators the page used.</summary>
    private static bool LabelAgrees(string label, decimal exact)
    {
        // Digits rejects empty strings, so leading, trailing or doubled separators fail. For
        // example, ",5" under "." as decimal splits into groups "" and "5", and "1,,234" leaves an
        // empty group.
        static bool Digits(string s) => s.Length > 0 && s.All(char.IsAsciiDigit);

        // The sign must agree with the value: "+" only for positive amounts, and "-" or U+2212 for
        // negative ones. Read guarantees exact is not zero.
        if ((label[0] == '+') != (exact > decimal.Zero)) return false;
        // Drops the sign, trims, collapses whitespace runs (including no-break and thin spaces) to
        // one space, and turns the typographic apostrophe into ASCII. One set of separator pairs
        // then covers all these renderings.
        var body = RenderedWhitespace.Replace(label[1..].Trim(), " ").Replace('’', '\'');
        // Six conventions are tried in turn, and the label is accepted as soon as one reproduces
        // exact, so the known value resolves ambiguous labels. For "+1.234" with exact 1234, the
        // ('.', ',') reading gives 1.234 and is passed over; then (',', '.') gives 1234 and
        // matches.
        foreach (var (decimalSeparator, thousandsSeparator) in new[] { ('.', ','), (',', '.'), ('.', ' '),
                     (',', ' '), ('.', '\''), (',', '\'') })
        {
            var fragments = body.Split(decimalSeparator);
            // At most one decimal separator is allowed, and the fraction after it must be all
            // digits. For example, "1.2.3" is skipped when "." is the decimal separator.
            if (fragments.Length > 2 || (fragments.Length == 2 && !Digits(fragments[1]))) continue;
            var groups = fragments[0].Split(thousandsSeparator);
            if (!groups.All(Digits)) continue;
            // With thousands separators, the first group has one to three digits and every later
            // group exactly three. So "12,34" can't pass as 1234 with "," as the thousands
            // separator, though it can pass as 12.34 with "," as the decimal. A single group has
            // no length limit, e.g. "1234".
            if (groups.Length > 1 && (groups[0].Length > 3
                || groups.Skip(1).Any(g => g.Length != 3))) continue;
            // Rebuilds an invariant-culture number: groups joined, then "." and the fraction if
            // there is one. For example, "1 234,5" under (',', ' ') becomes "1234.5".
            var unsigned = string.Concat(groups) + (fragments.Length == 2 ? "." + fragments[1] : "");
            // The sign is taken from exact, so the comparison checks magnitude after the sign test
            // above. Decimal equality ignores scale, so "+5,00" becomes "5.00" under (',', '.')
            // and still equals 5.
            if (decimal.TryParse((exact < decimal.Zero ? "-" : "") + unsigned,
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out var parsed) && parsed == exact) return true;
        }
        // No convention reproduced exact.
        return false;
    }

    /// <summary>
    /// Builds the full table of wordings. Each entry gives the event name, the kind reported to
    /// callers, whether it is an expense, and the format, optionally with a site label. Labelled
    /// entries accept only that label inside the " (CN ...)" suffix and are the only ones Read uses
    /// with a type column.
    /// </summary>
    private static Template[] MakeTemplates()
    {
        var templates = new List<Template>();
        // Adds one English and one Polish wording without a site label. Their {site} accepts
        // "Site" or "Strona", and Read ignores them whenever a type column is given.
        void AddEnglishAndPolish(string type, string kind, bool expense, string en, string pl)
        {
            templates.Add(new Template(type, kind, expense, en, ""));
            templates.Add(new Template(type, kind, expense, pl, ""));
        }
        // These repeat the labelled English and Polish boost wordings further down. A body
        // matching both gives identical readings, so the overlap is not treated as ambiguity.
        AddEnglishAndPolish("boost", "boost", false, "Received a boost{site} Your model {model} got a boost from {actor}", "Otrzymano wzmocnienie{site} Twój model {model} otrzymał wzmocnienie od {actor}");
        // The anchored end keeps this base wording from matching a weighted body, which carries an
        // extra sentence after the date. The Polish base and weighted sentences also differ before
        // the date.
        AddEnglishAndPolish("model", "model_reward", false, "Model Creation Daily Incentive{site} Your model {model} earned points reward on {date}.", "Codzienny program nagród za tworzenie modeli{site} Twój model {model} zdobył nagrodę punktową {date}.");
        // The weighted constants are appended to the date sentence, so these patterns require the
        // extra sentence right after "{date}.".
        AddEnglishAndPolish("weighted-model", "model_reward", false, "Model Creation Daily Incentive{site} Your model {model} earned points reward on {date}." + WeightedEN, "Codzienny program nagród za tworzenie modeli{site} Twój model {model} otrzymał nagrodę punktową w dniu {date}." + WeightedPL);
        AddEnglishAndPolish("profile", "print_profile", false, "Profile Daily Incentive{site} Your print profile {profile} of the model {model} earned points reward on {date}.", "Codzienna premia za profile druku{site} Twój profil druku {profile} modelu {model} zdobył nagrodę punktową {date}.");
        // From here the unlabelled wordings have no {site} placeholder and join title and text
        // with one space. Their site element is therefore always empty, and the prefix runs up to
        // the first placeholder, e.g. "Redemption Redeemed ".
        AddEnglishAndPolish("redeemed", "other_reward", true, "Redemption Redeemed {detail}.", "Wymiana Wymieniono punkty na {detail}.");
        AddEnglishAndPolish("redemption-request", "other_reward", true, "Redemption You have requested to redeem {detail}.", "Wymiana Złożono wniosek o wymianę punktów na {detail}.");
        // Deductions carry both model and profile, so Read checks the model and, when given, the
        // profile against these captures.
        AddEnglishAndPolish("profile-deduction", "print_profile", true, "Points Deducted for Profile Violation Points revoked due to Print Profile violation. (Relate Model:{model}, Print Profile: {profile})", "Odjęto punkty za naruszenie zasad dotyczących profili Odebrano punkty z powodu naruszenia zasad przez profil druku. (Powiązany model: {model}, profil druku: {profile})");
        AddEnglishAndPolish("removed-profile", "print_profile", true, "Removed from Exclusive Program Removed from the exclusive program due to a violation of the rules. Related model {model}, print profile {profile}.", "Usunięto z programu modeli ekskluzywnych Usunięto z programu modeli ekskluzywnych z powodu naruszenia zasad. Powiązany model: {model}, profil druku: {profile}.");
        AddEnglishAndPolish("removed-model", "other_reward", true, "Removed from Exclusive Program Your model {model} has been removed from the exclusive program due to a violation of the rules.", "Usunięto z programu modeli ekskluzywnych Twój model {model} został usunięty z programu modeli ekskluzywnych z powodu naruszenia zasad.");
        // Course and export wordings have no {model}, so the caller must pass an empty or
        // whitespace-only model for them to match.
        AddEnglishAndPolish("academy", "other_reward", false, "Bambu Academy You completed course {detail}", "Akademia Bambu Ukończono kurs {detail}");
        AddEnglishAndPolish("makerlab", "other_reward", false, "Created MakerLab Models Exported a model with {detail}", "Utworzone modele MakerLab Wyeksportowano model za pomocą {detail}");
        AddEnglishAndPolish("upload", "other_reward", false, "Upload a Model Published a new model {model}", "Prześlij model Opublikowano nowy model {model}");
        // With no placeholder at all, Prefix is the whole format and the pattern is just the
        // escaped text between the anchors.
        AddEnglishAndPolish("personal-profile", "other_reward", false, "Completed Personal Profile Personal profile completed.", "Uzupełniono Profil osobisty Uzupełniono profil osobisty.");
        // From here each wording carries the site word its page uses inside the suffix. The same
        // label text can serve several languages, and several labelled wordings share a title with
        // an unlabelled one above.
        templates.Add(new Template("boost", "boost", false, "Received a boost{site} Your model {model} got a boost from {actor}", "Site"));
        templates.Add(new Template("boost", "boost", false, "获得了助力{site} 你的模型 {model} 获得了 {actor} 的助力", "站"));
        // Placeholders sit directly against non-Latin text here. The lazy groups are bounded only
        // by the literal characters around them, not by spaces.
        templates.Add(new Template("boost", "boost", false, "收到 Boost{site} 您的模型 {model} 收到了來自 {actor} 的 Boost", "網站"));
        templates.Add(new Template("boost", "boost", false, "Einen Boost erhalten{site} Ihr Modell {model} erhielt einen Boost durch {actor}", "Seite"));
        templates.Add(new Template("boost", "boost", false, "A reçu un boost{site} Votre modèle {model} a reçu un boost de pouce de la part de {actor}", "Site"));
        templates.Add(new Template("boost", "boost", false, "Hai ricevuto un boost{site} Il tuo modello {model} ha ricevuto un boost da {actor}", "Sito"));
        templates.Add(new Template("boost", "boost", false, "Recibió un impulso{site} Su modelo {model} recibió un impulso de {actor}", "Página web"));
        templates.Add(new Template("boost", "boost", false, "ブーストを受けた{site} あなたのモデル {model} は {actor} からブーストされました。", "サイト"));
        templates.Add(new Template("boost", "boost", false, "Fick en boost{site} Din modell {model} fick boost av {actor}", "Webbplats"));
        // Spacing around placeholders is literal: whatever the page puts between the text and
        // {model} lands in the lazy group. That group is then compared with the trimmed, collapsed
        // model in Read.
        templates.Add(new Template("boost", "boost", false, "Recebeu um impulso{site} Seu modelo{model} recebeu um impulso de{actor}", "Site"));
        templates.Add(new Template("boost", "boost", false, "부스트를 받았습니다.{site} 귀하의 {model} 모델이 {actor}로부터 부스트를 받았습니다.", "사이트"));
        templates.Add(new Template("boost", "boost", false, "Получен буст{site} Ваша модель {model} получила буст от {actor}", "Сайт"));
        templates.Add(new Template("boost", "boost", false, "ได้รับบูสต์{site} โมเดล {model} ของคุณได้รับการบูสต์จาก {actor}", "ไซต์"));
        templates.Add(new Template("boost", "boost", false, "Menerima boost{site} Model Anda {model} mendapatkan boost dari {actor}", "Situs"));
        templates.Add(new Template("boost", "boost", false, "Đã nhận được lượt ủng hộ{site} Mô hình {model} của bạn vừa nhận được lượt ủng hộ từ {actor}", "Trang web"));
        templates.Add(new Template("boost", "boost", false, "Boost ontvangen{site} Je model {model} heeft een boost ontvangen van {actor}", "Site"));
        templates.Add(new Template("boost", "boost", false, "Λάβατε μία ενίσχυση{site} Το μοντέλο σας {model} έλαβε ενίσχυση από τον χρήστη {actor}", "Ιστότοπος"));
        templates.Add(new Template("boost", "boost", false, "Kiemelést kaptál{site} A {model} modelled kiemelést kapott {actor} felhasználótól", "Webhely"));
        templates.Add(new Template("boost", "boost", false, "Otrzymano wzmocnienie{site} Twój model {model} otrzymał wzmocnienie od {actor}", "Strona"));
        templates.Add(new Template("boost", "boost", false, "Ați primit o susținere{site} Modelul dumneavoastră {model} a fost susținut de {actor}", "Site"));
        templates.Add(new Template("boost", "boost", false, "Bir Boost Alındı{site} {model} modeliniz {actor} kullanıcısından bir boost aldı", "Site"));
        // Anonymous boosts end right after the boost phrase. The end anchor keeps them from
        // matching a line that names an actor, and their actor element is empty.
        templates.Add(new Template("boost-anonymous", "boost", false, "Received a boost{site} Your model {model} got a boost", "Site"));
        templates.Add(new Template("boost-anonymous", "boost", false, "获得了助力{site} 你的模型 {model} 获得了一次助力", "站"));
        templates.Add(new Template("boost-anonymous", "boost", false, "收到 Boost{site} 您的模型 {model} 收到了 Boost", "網站"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Einen Boost erhalten{site} Ihr Modell {model} hat einen Boost erhalten", "Seite"));
        templates.Add(new Template("boost-anonymous", "boost", false, "A reçu un boost{site} Votre modèle {model} a reçu un boost", "Site"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Hai ricevuto un boost{site} Il tuo modello{model} ha ricevuto un Boost", "Sito"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Recibió un impulso{site} Tu modelo {model} recibió un impulso", "Página web"));
        templates.Add(new Template("boost-anonymous", "boost", false, "ブーストを受けた{site} あなたのモデル {model} がブーストされました", "サイト"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Fick en boost{site} Din modell {model} har fått en boost", "Webbplats"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Recebeu um impulso{site} Seu modelo{model} recebeu um impulso", "Site"));
        templates.Add(new Template("boost-anonymous", "boost", false, "부스트를 받았습니다.{site} {model} 모델이 부스트를 받았습니다.", "사이트"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Получен буст{site} Ваша модель {model} получила буст", "Сайт"));
        templates.Add(new Template("boost-anonymous", "boost", false, "ได้รับบูสต์{site} โมเดล {model} ของคุณได้รับการบูสต์", "ไซต์"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Menerima boost{site} Model Anda {model} mendapatkan boost", "Situs"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Đã nhận được lượt ủng hộ{site} Mô hình {model} của bạn vừa nhận được lượt ủng hộ", "Trang web"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Boost ontvangen{site} Je model {model} heeft een boost ontvangen", "Site"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Λάβατε μία ενίσχυση{site} Το μοντέλο σας {model} έλαβε μία ενίσχυση", "Ιστότοπος"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Kiemelést kaptál{site} A {model} modelled kiemelést kapott", "Webhely"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Otrzymano wzmocnienie{site} Twój model {model} otrzymał wzmocnienie", "Strona"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Ați primit o susținere{site} Modelul dumneavoastră {model} a fost susținut", "Site"));
        templates.Add(new Template("boost-anonymous", "boost", false, "Bir Boost Alındı{site} {model} modeliniz bir boost aldı", "Site"));
        // Daily model rewards capture the reward day as a yyyy-MM-dd {date}, which goes into the
        // identity next to the wall time.
        templates.Add(new Template("model", "model_reward", false, "Model Creation Daily Incentive{site} Your model {model} earned points reward on {date}.", "Site"));
        templates.Add(new Template("model", "model_reward", false, "模型创作日常激励{site} 您的模型 {model} 在 {date} 获得了积分奖励。", "站"));
        templates.Add(new Template("model", "model_reward", false, "模型創作每日獎勵{site} 您的模型{model}於{date}獲得積分獎勵。", "網站"));
        templates.Add(new Template("model", "model_reward", false, "Täglicher Anreiz für die Modellerstellung{site} Ihr Modell {model} hat am {date} Punkte verdient.", "Seite"));
        templates.Add(new Template("model", "model_reward", false, "Incitation quotidienne à la création de modèles{site} Votre modèle {model}a gagné des points de récompense le {date}.", "Site"));
        templates.Add(new Template("model", "model_reward", false, "Incentivo Giornaliero per la Creazione di Modelli{site} Il modello {model} ha guadagnato punti il {date}.", "Sito"));
        templates.Add(new Template("model", "model_reward", false, "Incentivo diario para creación de modelos{site} Tu modelo {model} obtuvo puntos de recompensa el {date}.", "Página web"));
        // Corner brackets around {model} are literal, so the captured name stops before the
        // closing bracket.
        templates.Add(new Template("model", "model_reward", false, "モデル作成デイリー報酬{site} モデル「{model}」に対し、{date} にポイント リワードを獲得しました。", "サイト"));
        templates.Add(new Template("model", "model_reward", false, "Dagligt incitament för modellskapande{site} Din modell {model} belönades med poäng den {date}.", "Webbplats"));
        templates.Add(new Template("model", "model_reward", false, "Incentivo Diário de Criação de Modelo{site} Seu modelo {model} ganhou pontos de recompensa em {date}.", "Site"));
        templates.Add(new Template("model", "model_reward", false, "모델 제작 일일 인센티브{site} 귀하의 모델 {model}은 {date}에서 포인트 보상을 획득했습니다.", "사이트"));
        templates.Add(new Template("model", "model_reward", false, "Ежедневное поощрение за создание моделей{site} Ваша модель {model} получила вознаграждение в баллах {date}.", "Сайт"));
        templates.Add(new Template("model", "model_reward", false, "รางวัลจูงใจรายวันจากการสร้างโมเดล{site} โมเดล {model} ของคุณได้รับรางวัลคะแนนเมื่อวันที่ {date}", "ไซต์"));
        templates.Add(new Template("model", "model_reward", false, "Insentif Harian Pembuatan Model{site} Model {model} Anda mendapatkan hadiah poin pada {date}.", "Situs"));
        templates.Add(new Template("model", "model_reward", false, "Khuyến khích hàng ngày cho sáng tạo mô hình{site} Mô hình {model} của bạn đã nhận được phần thưởng điểm vào ngày {date}.", "Trang web"));
        templates.Add(new Template("model", "model_reward", false, "Dagelijkse incentive voor het maken van modellen{site} Je model {model} heeft op {date} een puntenbeloning verdiend.", "Site"));
        templates.Add(new Template("model", "model_reward", false, "Ημερήσιο κίνητρο δημιουργίας μοντέλων{site} Το μοντέλο σας {model} κέρδισε πόντους επιβράβευσης στις {date}.", "Ιστότοπος"));
        // Placeholder order varies by language. Here the date comes first and the model name sits
        // in trailing parentheses, which Regex.Escape makes literal.
        templates.Add(new Template("model", "model_reward", false, "Modellalkotási napi ösztönző{site} A modelled {date} napján pontjutalmat szerzett. (Modell: {model}).", "Webhely"));
        templates.Add(new Template("model", "model_reward", false, "Codzienny program nagród za tworzenie modeli{site} Twój model {model} zdobył nagrodę punktową {date}.", "Strona"));
        templates.Add(new Template("model", "model_reward", false, "Stimulent zilnic pentru crearea de modele{site} Modelul dumneavoastră {model} a primit o recompensă în puncte la data de {date}.", "Site"));
        templates.Add(new Template("model", "model_reward", false, "Model Oluşturma Günlük Teşviki{site} {model} adlı modeliniz {date} tarihinde puan ödülü kazandı.", "Site"));
        // Weighted rewards share their title with base model rewards, so they fall under the same
        // first-character bucket. The anchored pattern tells them apart by the trailing sentence.
        templates.Add(new Template("weighted-model", "model_reward", false, "Model Creation Daily Incentive{site} Your model {model} earned points reward on {date}." + WeightedEN, "Site"));
        // Labelled weighted wordings are written out in full. The two constants are only used for
        // the English entries and the unlabelled Polish one.
        templates.Add(new Template("weighted-model", "model_reward", false, "模型创作日常激励{site} 您的模型 {model} 在 {date} 获得了积分奖励。该模型近期受到较多用户欢迎，并在视觉表现、趣味性或实用性方面表现良好，因此本次获得了额外加权，积分奖励有所提升。期待您持续创作同质量模型，获得更多积分激励。", "站"));
        templates.Add(new Template("weighted-model", "model_reward", false, "模型創作每日獎勵{site} 您的模型 {model} 在 {date} 獲得了積分獎勵。由於該模型在視覺吸引力、使用體驗樂趣或功能實用性方面引起了使用者的共鳴，我們已為其積分額外加權。繼續創作類似的模型以賺取更多獎勵。", "網站"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Täglicher Anreiz für die Modellerstellung{site} Ihr Modell {model} hat am {date} eine Punkteprämie erhalten. Da es bei den Nutzern durch seine visuelle Attraktivität, das Erlebnis oder die funktionale Praktikabilität Anklang gefunden hat, haben wir seine Punkte extra gewichtet. Erstellen Sie weiterhin solche Modelle, um mehr Prämien zu verdienen.", "Seite"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Incitation quotidienne à la création de modèles{site} Votre modèle {model} a remporté des points de récompense le {date}. Comme il a rencontré un vif succès auprès des utilisateurs pour son attrait visuel, son agrément d'utilisation ou sa praticité, ses points ont été majorés. Continuez à créer de tels modèles pour gagner davantage de récompenses.", "Site"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Incentivo Giornaliero per la Creazione di Modelli{site} Il tuo modello {model} ha guadagnato punti ricompensa il {date}. Dato che ha riscosso successo tra gli utenti per il suo impatto visivo, il piacere dell'esperienza o la praticità funzionale, abbiamo applicato una ponderazione extra ai suoi punti. Continua a creare modelli come questo per guadagnare più ricompense.", "Sito"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Incentivo diario para creación de modelos{site} Tu modelo {model} ganó una recompensa de puntos el {date}. Como ha resonado entre los usuarios por su atractivo visual, disfrute experiencial o practicidad funcional, hemos aplicado una ponderación adicional a sus puntos. Sigue creando modelos como este para ganar más recompensas.", "Página web"));
        // The date precedes the model here; both are still bounded by the fixed text on either
        // side.
        templates.Add(new Template("weighted-model", "model_reward", false, "モデル作成デイリー報酬{site} {date}に、あなたのモデル「{model}」がポイント報酬を獲得しました。視覚的な魅力、体験の楽しさ、または実用性の高さがユーザーから高く評価されたため、ポイントに加算倍率が適用されました。今後もこのようなモデルの制作を続けて、さらなる報酬を獲得しましょう。", "サイト"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Dagligt incitament för modellskapande{site} Din modell {model} belönades med poäng den {date}. Eftersom den har uppskattats av användare för sitt visuella utseende, den positiva upplevelsen eller den funktionella användbarheten har vi tilldelat poängen en extra viktning. Fortsätt att skapa sådana modeller för att tjäna fler belöningar.", "Webbplats"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Incentivo Diário de Criação de Modelo{site} Seu modelo {model} ganhou pontos de recompensa em {date}. Como ele teve boa aceitação entre os usuários por seu apelo visual, experiência agradável ou praticidade funcional, atribuímos uma ponderação extra aos pontos. Continue criando modelos como esse para ganhar mais recompensas.", "Site"));
        templates.Add(new Template("weighted-model", "model_reward", false, "모델 제작 일일 인센티브{site} {date}에 모델 {model}이(가) 포인트 보상을 받았습니다. 시각적인 매력, 사용의 즐거움 또는 기능적인 실용성 측면에서 사용자들의 좋은 반응을 얻어 포인트에 추가 가중치를 적용했습니다. 앞으로도 이처럼 매력적인 모델을 계속 제작하고 더 많은 보상을 받아 보세요.", "사이트"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Ежедневное поощрение за создание моделей{site} Ваша модель {model} принесла баллы {date}. Мы применили к её баллам повышающий коэффициент, так как она нашла отклик у пользователей благодаря своей визуальной привлекательности, приятному пользовательскому опыту или функциональной практичности. Продолжайте создавать такие модели, чтобы получать ещё больше наград.", "Сайт"));
        templates.Add(new Template("weighted-model", "model_reward", false, "รางวัลจูงใจรายวันจากการสร้างโมเดล{site} โมเดลของคุณ {model} ได้รับคะแนนรางวัลเมื่อวันที่ {date} เนื่องจากโมเดลได้รับความนิยมจากผู้ใช้ทั้งในด้านความสวยงาม ประสบการณ์การใช้งาน หรือประโยชน์ใช้สอยจริง เราจึงได้เพิ่มน้ำหนักคะแนนพิเศษให้ สร้างสรรค์โมเดลแบบนี้ต่อไปเพื่อรับรางวัลเพิ่มเติม", "ไซต์"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Insentif Harian Pembuatan Model{site} Model Anda {model} mendapatkan hadiah poin pada {date}. Karena model ini telah disukai pengguna berkat daya tarik visual, kenikmatan pengalaman, atau kepraktisan fungsionalnya, kami menambahkan bobot ekstra pada poinnya. Teruslah membuat model seperti ini untuk mendapatkan lebih banyak hadiah.", "Situs"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Khuyến khích hàng ngày cho sáng tạo mô hình{site} Mô hình {model} của bạn đã nhận được phần thưởng điểm vào ngày {date}. Vì mô hình này được người dùng yêu thích nhờ tính thẩm mỹ, trải nghiệm thú vị hoặc tính ứng dụng thực tế, chúng tôi đã áp dụng hệ số cộng thêm cho điểm của mô hình. Hãy tiếp tục sáng tạo những mô hình như vậy để nhận thêm nhiều phần thưởng.", "Trang web"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Dagelijkse incentive voor het maken van modellen{site} Je model {model} heeft op {date} een puntenbeloning verdiend. Omdat het bij gebruikers een snaar heeft geraakt met zijn visuele aantrekkingskracht, gebruikersplezier of functionele bruikbaarheid, hebben we de punten extra laten wegen. Blijf dit soort modellen maken om meer beloningen te verdienen.", "Site"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Ημερήσιο κίνητρο δημιουργίας μοντέλων{site} Το μοντέλο σας {model} έλαβε επιβράβευση με πόντους στις {date}. Επειδή κέρδισε το ενδιαφέρον των χρηστών χάρη στην οπτική του ελκυστικότητα, την ευχάριστη εμπειρία χρήσης ή την πρακτική του χρησιμότητα, εφαρμόσαμε επιπλέον συντελεστή βαρύτητας στους πόντους του. Συνεχίστε να δημιουργείτε παρόμοια μοντέλα για να κερδίζετε περισσότερες ανταμοιβές.", "Ιστότοπος"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Modellalkotási napi ösztönző{site} A(z) {model} modelled pontjutalmat kapott ekkor: {date}. Mivel látványával, az általa nyújtott élménnyel vagy praktikus funkcióival elnyerte a felhasználók tetszését, a pontszámításnál extra súlyozást alkalmaztunk. Készíts továbbra is hasonló modelleket további jutalmakért.", "Webhely"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Codzienny program nagród za tworzenie modeli{site} Twój model {model} otrzymał nagrodę punktową w dniu {date}. Ponieważ spodobał się użytkownikom ze względu na atrakcyjny wygląd, przyjemność z użytkowania lub praktyczne zastosowanie, przyznaliśmy mu dodatkowy mnożnik punktów. Twórz kolejne takie modele, aby zdobywać więcej nagród.", "Strona"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Stimulent zilnic pentru crearea de modele{site} Modelul dvs. {model} a obținut puncte de recompensă pe {date}. Deoarece a fost apreciat de utilizatori pentru atractivitatea sa vizuală, experiența plăcută sau caracterul practic, am aplicat o pondere suplimentară punctelor sale. Continuați să creați modele similare pentru a câștiga mai multe recompense.", "Site"));
        templates.Add(new Template("weighted-model", "model_reward", false, "Model Oluşturma Günlük Teşviki{site} Modeliniz {model}, {date} tarihinde puan ödülü kazandı. Görsel çekiciliği, deneyimsel keyfi veya işlevsel pratikliği sayesinde kullanıcıların ilgisini çektiği için, bu modele verilen puanlara ekstra ağırlık uyguladık. Daha fazla ödül kazanmak için bu tür modeller oluşturmaya devam edin.", "Site"));
        // Shared-model rewards use the same titles as base model rewards, with an extra clause.
        // Their distinct event name keeps their identity apart from a base reward with the same
        // model, date and amount.
        templates.Add(new Template("shared-model", "model_reward", false, "Model Creation Daily Incentive{site} As the original creator of this model, your model {model} earned points reward on {date}.", "Site"));
        templates.Add(new Template("shared-model", "model_reward", false, "模型创作日常激励{site} 作为该模型的原作者，您的模型 {model} 在 {date} 获得了积分奖励。", "站"));
        templates.Add(new Template("shared-model", "model_reward", false, "模型創作每日獎勵{site} 作為此模型的原始創作者，您的模型{model}於{date}獲得積分獎勵。", "網站"));
        templates.Add(new Template("shared-model", "model_reward", false, "Täglicher Anreiz für die Modellerstellung{site} Als ursprünglicher Gestalter des Modells haben Sie mit Ihrem Modell {model} am {date} Punkte verdient.", "Seite"));
        templates.Add(new Template("shared-model", "model_reward", false, "Incitation quotidienne à la création de modèles{site} En tant que créateur original de ce modèle, votre modèle a gagné {model} points de récompense le {date}.", "Site"));
        templates.Add(new Template("shared-model", "model_reward", false, "Incentivo Giornaliero per la Creazione di Modelli{site} In qualità di autore originale, il modello {model} ha guadagnato punti il {date}.", "Sito"));
        templates.Add(new Template("shared-model", "model_reward", false, "Incentivo diario para creación de modelos{site} Como creador original de este modelo, tu modelo {model} obtuvo puntos de recompensa el {date}.", "Página web"));
        templates.Add(new Template("shared-model", "model_reward", false, "モデル作成デイリー報酬{site} モデル「{model}」のオリジナル制作者として、{date} にポイント リワードを獲得しました。", "サイト"));
        templates.Add(new Template("shared-model", "model_reward", false, "Dagligt incitament för modellskapande{site} Som ursprunglig skapare av modellen belönades din modell {model} med poäng den {date}.", "Webbplats"));
        templates.Add(new Template("shared-model", "model_reward", false, "Incentivo Diário de Criação de Modelo{site} Como criador original, seu modelo {model} ganhou pontos de recompensa em {date}.", "Site"));
        templates.Add(new Template("shared-model", "model_reward", false, "모델 제작 일일 인센티브{site} 이 모델의 원작자로서 귀하의 모델 {model}은 {date}에 포인트 보상을 획득했습니다.", "사이트"));
        templates.Add(new Template("shared-model", "model_reward", false, "Ежедневное поощрение за создание моделей{site} Ваша модель {model}, оригинальным автором которой вы являетесь, получила вознаграждение в баллах {date}.", "Сайт"));
        templates.Add(new Template("shared-model", "model_reward", false, "รางวัลจูงใจรายวันจากการสร้างโมเดล{site} ในฐานะผู้สร้างสรรค์โมเดลต้นฉบับ โมเดล {model} ของคุณได้รับรางวัลคะแนนเมื่อวันที่ {date}", "ไซต์"));
        templates.Add(new Template("shared-model", "model_reward", false, "Insentif Harian Pembuatan Model{site} Sebagai pembuat asli model ini, model {model} Anda mendapatkan hadiah poin pada {date}.", "Situs"));
        templates.Add(new Template("shared-model", "model_reward", false, "Khuyến khích hàng ngày cho sáng tạo mô hình{site} Là người tạo gốc của mô hình này, mô hình {model} của bạn đã nhận được phần thưởng điểm vào ngày {date}.", "Trang web"));
        templates.Add(new Template("shared-model", "model_reward", false, "Dagelijkse incentive voor het maken van modellen{site} Als originele maker van dit model ontving je op {date} een puntenbeloning voor {model}.", "Site"));
        templates.Add(new Template("shared-model", "model_reward", false, "Ημερήσιο κίνητρο δημιουργίας μοντέλων{site} Ως αρχικός δημιουργός αυτού του μοντέλου, κερδίσατε πόντους επιβράβευσης για το μοντέλο σας {model} στις {date}.", "Ιστότοπος"));
        // Text such as "a(z)" is plain wording; its parentheses are escaped and matched literally.
        templates.Add(new Template("shared-model", "model_reward", false, "Modellalkotási napi ösztönző{site} A modell eredeti készítőjeként a(z) {model} modelledért {date} napján pontjutalmat kaptál.", "Webhely"));
        templates.Add(new Template("shared-model", "model_reward", false, "Codzienny program nagród za tworzenie modeli{site} Jako pierwotny twórca modelu {model} otrzymujesz nagrodę punktową przyznaną za niego {date}.", "Strona"));
        templates.Add(new Template("shared-model", "model_reward", false, "Stimulent zilnic pentru crearea de modele{site} În calitate de creator original al modelului {model}, ați primit o recompensă în puncte la data de {date}.", "Site"));
        templates.Add(new Template("shared-model", "model_reward", false, "Model Oluşturma Günlük Teşviki{site} Bu modelin orijinal içerik üreticisi olarak, {model} adlı modeliniz {date} tarihinde puan ödülü kazandı.", "Site"));
        // Profile rewards capture both {profile} and {model}. When Read gets an empty profile
        // name, readings from this event and from "donated-profile" go to the fallback in Read.
        templates.Add(new Template("profile", "print_profile", false, "Profile Daily Incentive{site} Your print profile {profile} of the model {model} earned points reward on {date}.", "Site"));
        // {model} comes before {profile} here. With a known profile, both captures are pinned.
        // Without one, the model comparison alone decides where the lazy groups split.
        templates.Add(new Template("profile", "print_profile", false, "打印配置日常激励{site} 您为模型 {model} 添加的打印配置 {profile} 在 {date} 获得了积分奖励。", "站"));
        templates.Add(new Template("profile", "print_profile", false, "設定檔每日獎勵{site} 您的模型{model}的列印配置{profile}於{date}獲得積分獎勵。", "網站"));
        templates.Add(new Template("profile", "print_profile", false, "Täglicher Profil-Anreiz{site} Ihr Druckprofil {profile} des Modells {model} hat am {date} Punkte verdient.", "Seite"));
        templates.Add(new Template("profile", "print_profile", false, "Incitation quotidienne au profil{site} Votre profil d'impression {profile} du modèle {model} a permis de gagner des points de récompense le {date}.", "Site"));
        templates.Add(new Template("profile", "print_profile", false, "Incentivo Giornaliero per il Profilo{site} Il profilo di stampa {profile} del modello {model} ha guadagnato punti il {date}.", "Sito"));
        templates.Add(new Template("profile", "print_profile", false, "Incentivo diario para perfiles{site} Tu perfil de impresión {profile} del modelo {model} obtuvo puntos de recompensa el {date}.", "Página web"));
        templates.Add(new Template("profile", "print_profile", false, "プロフィールデイリー報酬{site} モデル「{model}」のプリント プロファイル「{profile}」に対し、{date} にポイント リワードを獲得しました。", "サイト"));
        templates.Add(new Template("profile", "print_profile", false, "Profilens dagliga incitament{site} Din utskriftsprofil {profile} av modellen {model} belönades med poäng den {date}.", "Webbplats"));
        templates.Add(new Template("profile", "print_profile", false, "Incentivo Diário de Perfil{site} Seu perfil de impressão {profile} do modelo {model} ganhou pontos de recompensa em {date}.", "Site"));
        templates.Add(new Template("profile", "print_profile", false, "프로필 일일 인센티브{site} 모델 {model}의 프린트 프로필 {profile}에서 {date}에 포인트 보상을 획득했습니다.", "사이트"));
        templates.Add(new Template("profile", "print_profile", false, "Ежедневное поощрение за профили печати{site} Ваш профиль печати {profile} для модели {model} получил вознаграждение в баллах {date}.", "Сайт"));
        templates.Add(new Template("profile", "print_profile", false, "รางวัลจูงใจรายวันสำหรับโปรไฟล์{site} โปรไฟล์การพิมพ์ {profile} ของคุณสำหรับโมเดล {model} ได้รับรางวัลคะแนนเมื่อวันที่ {date}", "ไซต์"));
        templates.Add(new Template("profile", "print_profile", false, "Insentif Harian Profil{site} Profil cetak {profile} Anda dari model {model} mendapatkan hadiah poin pada {date}.", "Situs"));
        templates.Add(new Template("profile", "print_profile", false, "Phần thưởng hàng ngày cho cấu hình in{site} Cấu hình in {profile} cho mô hình {model} của bạn đã nhận được phần thưởng điểm vào ngày {date}.", "Trang web"));
        templates.Add(new Template("profile", "print_profile", false, "Dagelijkse incentive voor profielen{site} Je printprofiel {profile} van het model {model} heeft op {date} een puntenbeloning verdiend.", "Site"));
        templates.Add(new Template("profile", "print_profile", false, "Ημερήσιο κίνητρο προφίλ εκτύπωσης{site} Το προφίλ εκτύπωσής σας {profile} για το μοντέλο {model} κέρδισε πόντους επιβράβευσης στις {date}.", "Ιστότοπος"));
        // The model precedes the profile in this wording as well. The capture element order in the
        // identity stays fixed whatever the sentence order.
        templates.Add(new Template("profile", "print_profile", false, "Profil napi ösztönzője{site} A(z) {model} modellhez tartozó {profile} nyomtatási profilod {date} napján pontjutalmat szerzett.", "Webhely"));
        templates.Add(new Template("profile", "print_profile", false, "Codzienna premia za profile druku{site} Twój profil druku {profile} modelu {model} zdobył nagrodę punktową {date}.", "Strona"));
        templates.Add(new Template("profile", "print_profile", false, "Stimulent zilnic pentru profil{site} Profilul dumneavoastră de imprimare {profile} al modelului {model} a primit o recompensă în puncte la data de {date}.", "Site"));
        templates.Add(new Template("profile", "print_profile", false, "Profil Günlük Teşviki{site} {profile} adlı yazdırma profiliniz, {model} modeline ait olarak {date} tarihinde puan ödülü kazandı.", "Site"));
        // Donated profiles also capture a profile name and share the fallback treatment of
        // "profile" when the caller's profile is empty.
        templates.Add(new Template("donated-profile", "print_profile", false, "Profile Daily Incentive{site} A donated Print Profile {profile} of the model {model} earned points reward on {date}.", "Site"));
        templates.Add(new Template("donated-profile", "print_profile", false, "打印配置日常激励{site} 他人为模型 {model} 赠予的打印配置 {profile} 在 {date} 获得了积分奖励。", "站"));
        templates.Add(new Template("donated-profile", "print_profile", false, "設定檔每日獎勵{site} 捐贈的 {model} 模型之列印配置{profile} 已於 {date} 獲得積分獎勵。", "網站"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Täglicher Profil-Anreiz{site} Ein zur Verfügung gestelltes Druckprofil {profile} des Modells {model} hat am {date} Punkte verdient.", "Seite"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Incitation quotidienne au profil{site} Un profil d'impression {profile} donné du modèle {model} a permis de gagner des points de récompense le {date}.", "Site"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Incentivo Giornaliero per il Profilo{site} Il profilo di stampa donato {profile} del modello {model} ha guadagnato punti il {date}.", "Sito"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Incentivo diario para perfiles{site} Un perfil de impresión donado {profile} del modelo {model} obtuvo puntos de recompensa el {date}.", "Página web"));
        templates.Add(new Template("donated-profile", "print_profile", false, "プロフィールデイリー報酬{site} 寄贈されたモデル「{model}」のプリント プロファイル「{profile}」に対し、{date} にポイント リワードを獲得しました。", "サイト"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Profilens dagliga incitament{site} En donerad utskriftsprofil {profile} av modellen {model} belönades med poäng den {date}.", "Webbplats"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Incentivo Diário de Perfil{site} Um perfil de impressão doado {profile} do modelo {model} ganhou pontos de recompensa em {date}.", "Site"));
        templates.Add(new Template("donated-profile", "print_profile", false, "프로필 일일 인센티브{site} 모델 {model}의 기부된 프린트 프로필 {profile}에서 {date}에 포인트 보상을 획득했습니다.", "사이트"));
        // The model name is followed by a comma clause here. The lazy model group ends at that
        // comma only if the rest of the pattern then matches.
        templates.Add(new Template("donated-profile", "print_profile", false, "Ежедневное поощрение за профили печати{site} Профиль печати {profile} для модели {model}, вознаграждение за который передано вам, принёс баллы {date}.", "Сайт"));
        templates.Add(new Template("donated-profile", "print_profile", false, "รางวัลจูงใจรายวันสำหรับโปรไฟล์{site} โปรไฟล์การพิมพ์ที่บริจาค {profile} ของโมเดล {model} ได้รับรางวัลคะแนนเมื่อวันที่ {date}", "ไซต์"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Insentif Harian Profil{site} Profil Cetak {profile} yang didonasikan dari model {model} mendapatkan hadiah poin pada {date}.", "Situs"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Phần thưởng hàng ngày cho cấu hình in{site} Một cấu hình in được đóng góp {profile} của mô hình {model} đã nhận được phần thưởng điểm vào ngày {date}.", "Trang web"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Dagelijkse incentive voor profielen{site} Een gedoneerd Printprofiel {profile} van het model {model} heeft op {date} een puntenbeloning verdiend.", "Site"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Ημερήσιο κίνητρο προφίλ εκτύπωσης{site} Το προφίλ εκτύπωσης {profile} για το μοντέλο {model}, του οποίου οι πόντοι επιβράβευσης παραχωρήθηκαν, κέρδισε πόντους επιβράβευσης στις {date}.", "Ιστότοπος"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Profil napi ösztönzője{site} Egy adományozott {profile} nyomtatási profil a(z) {model} modellhez {date} napján pontjutalmat szerzett.", "Webhely"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Codzienna premia za profile druku{site} Profil druku {profile} modelu {model}, z którego nagrodę punktową przekazano Tobie, zdobył nagrodę punktową dnia {date}.", "Strona"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Stimulent zilnic pentru profil{site} Un profil de imprimare donat {profile} al modelului {model} a primit o recompensă în puncte la data de {date}.", "Site"));
        templates.Add(new Template("donated-profile", "print_profile", false, "Profil Günlük Teşviki{site} {model} modelinin bağışlanmış {profile} Yazdırma Profili, {date} tarihinde puan ödülü kazandı.", "Site"));
        // These wordings name no profile, so their profile element is empty. They are not deferred
        // like "profile" and "donated-profile", so with an empty profile argument a match here
        // takes precedence over any fallback reading.
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Profile Daily Incentive{site} A donated Print Profile of the model {model} earned points reward on {date}.", "Site"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "打印配置日常激励{site} 他人为模型 {model} 赠予的打印配置在 {date} 获得了积分奖励。", "站"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "設定檔每日獎勵{site} 捐贈的 {model} 模型之列印配置已於 {date} 獲得積分獎勵。", "網站"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Täglicher Profil-Anreiz{site} Ein zur Verfügung gestelltes Druckprofil des Modells {model} hat am {date} Punkte verdient.", "Seite"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Incitation quotidienne au profil{site} Un profil d'impression donné du modèle {model} a permis de gagner des points de récompense le {date}.", "Site"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Incentivo Giornaliero per il Profilo{site} Il profilo di stampa donato del modello {model} ha guadagnato punti il {date}.", "Sito"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Incentivo diario para perfiles{site} Un perfil de impresión donado del modelo {model} obtuvo puntos de recompensa el {date}.", "Página web"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "プロフィールデイリー報酬{site} 寄贈されたモデル「{model}」のプリント プロファイルに対し、{date} にポイント リワードを獲得しました。", "サイト"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Profilens dagliga incitament{site} En donerad utskriftsprofil av modellen {model} belönades med poäng den {date}.", "Webbplats"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Incentivo Diário de Perfil{site} Um perfil de impressão doado do modelo {model} ganhou pontos de recompensa em {date}.", "Site"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "프로필 일일 인센티브{site} 모델 {model}의 기부된 프린트 프로필에서 {date}에 포인트 보상을 획득했습니다.", "사이트"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Ежедневное поощрение за профили печати{site} Профиль печати для модели {model}, вознаграждение за который передано вам, принёс баллы {date}.", "Сайт"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "รางวัลจูงใจรายวันสำหรับโปรไฟล์{site} โปรไฟล์การพิมพ์ที่บริจาคของโมเดล {model} ได้รับรางวัลคะแนนเมื่อวันที่ {date}", "ไซต์"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Insentif Harian Profil{site} Profil Cetak yang disumbangkan dari model {model} mendapatkan hadiah poin pada {date}.", "Situs"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Phần thưởng hàng ngày cho cấu hình in{site} Một cấu hình in được đóng góp của mô hình {model} đã nhận được phần thưởng điểm vào ngày {date}.", "Trang web"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Dagelijkse incentive voor profielen{site} Een gedoneerd Printprofiel van het model {model} heeft op {date} een puntenbeloning verdiend.", "Site"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Ημερήσιο κίνητρο προφίλ εκτύπωσης{site} Ένα προφίλ εκτύπωσης για το μοντέλο {model}, του οποίου οι πόντοι επιβράβευσης παραχωρήθηκαν, κέρδισε πόντους επιβράβευσης στις {date}.", "Ιστότοπος"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Profil napi ösztönzője{site} Egy adományozott nyomtatási profil a(z) {model} modellhez {date} napján pontjutalmat szerzett.", "Webhely"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Codzienna premia za profile druku{site} Profil druku modelu {model}, z którego nagrodę punktową przekazano Tobie, zdobył nagrodę punktową dnia {date}.", "Strona"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Stimulent zilnic pentru profil{site} Un profil de imprimare donat al modelului {model} a primit o recompensă în puncte la data de {date}.", "Site"));
        templates.Add(new Template("donated-profile-without-name", "print_profile", false, "Profil Günlük Teşviki{site} {model} modelinin bağışlanmış Yazdırma Profili {date} tarihinde puan ödülü kazandı.", "Site"));
        // Redemptions are expenses, matched only with negative amounts. They have no {model}, so
        // Read needs an empty model, and the redeemed item goes into the detail element.
        templates.Add(new Template("redeemed", "other_reward", true, "Redemption{site} Redeemed {detail}.", "Site"));
        templates.Add(new Template("redeemed", "other_reward", true, "兑换{site} 已兑换 {detail}。", "站"));
        templates.Add(new Template("redeemed", "other_reward", true, "兌換{site} 已兌換 {detail}。", "網站"));
        templates.Add(new Template("redeemed", "other_reward", true, "Einlösung{site} Eingelöst {detail}.", "Seite"));
        templates.Add(new Template("redeemed", "other_reward", true, "Échange{site} Racheté {detail}.", "Site"));
        templates.Add(new Template("redeemed", "other_reward", true, "Riscatto{site} Riscattato {detail}.", "Sito"));
        templates.Add(new Template("redeemed", "other_reward", true, "Redención{site} Redimido {detail}.", "Página web"));
        // The detail comes first after the site suffix, and the wording ends without a period.
        templates.Add(new Template("redeemed", "other_reward", true, "引き換え{site} {detail}は引換え済みです", "サイト"));
        templates.Add(new Template("redeemed", "other_reward", true, "Inlösen{site} Inlöst {detail}.", "Webbplats"));
        templates.Add(new Template("redeemed", "other_reward", true, "Redenção{site} Resgatado{detail} .", "Site"));
        templates.Add(new Template("redeemed", "other_reward", true, "교환{site} {detail} 교환됨.", "사이트"));
        templates.Add(new Template("redeemed", "other_reward", true, "Обмен баллов{site} Баллы обменяны на {detail}.", "Сайт"));
        templates.Add(new Template("redeemed", "other_reward", true, "การแลกรับ{site} แลกรับ {detail} แล้ว", "ไซต์"));
        templates.Add(new Template("redeemed", "other_reward", true, "Penukaran{site} {detail} telah ditukar.", "Situs"));
        templates.Add(new Template("redeemed", "other_reward", true, "Đổi thưởng{site} Đã đổi {detail}.", "Trang web"));
        templates.Add(new Template("redeemed", "other_reward", true, "Inwisseling{site} Ingewisseld voor {detail}.", "Site"));
        templates.Add(new Template("redeemed", "other_reward", true, "Εξαργύρωση{site} Εξαργυρώσατε το {detail}.", "Ιστότοπος"));
        templates.Add(new Template("redeemed", "other_reward", true, "Beváltás{site} Beváltva: {detail}.", "Webhely"));
        templates.Add(new Template("redeemed", "other_reward", true, "Wymiana{site} Wymieniono punkty na {detail}.", "Strona"));
        templates.Add(new Template("redeemed", "other_reward", true, "Răscumpărare{site} Răscumpărat: {detail}.", "Site"));
        templates.Add(new Template("redeemed", "other_reward", true, "Kullanım{site} {detail} kullanıldı.", "Site"));
        // Requests share each language's redemption title with the redeemed wordings above. The
        // anchored text after the site suffix separates the two events.
        templates.Add(new Template("redemption-request", "other_reward", true, "Redemption{site} You have requested to redeem {detail}.", "Site"));
        templates.Add(new Template("redemption-request", "other_reward", true, "兑换{site} 您已申请兑换{detail} 。", "站"));
        templates.Add(new Template("redemption-request", "other_reward", true, "兌換{site} 您已請求兌換 {detail}。", "網站"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Einlösung{site} Sie haben beantragt, {detail} einzulösen.", "Seite"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Échange{site} Vous avez demandé à échanger {detail} .", "Site"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Riscatto{site} Hai richiesto di riscattare {detail}.", "Sito"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Redención{site} Ha solicitado canjear {detail}.", "Página web"));
        // This title is also the start of the declined wording below, so all three redemption
        // events share a bucket and a prefix match.
        templates.Add(new Template("redemption-request", "other_reward", true, "引き換え{site} {detail}引き換えをリクエストしました。", "サイト"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Inlösen{site} Du har begärt att lösa in {detail}.", "Webbplats"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Redenção{site} Você solicitou o resgate{detail} .", "Site"));
        templates.Add(new Template("redemption-request", "other_reward", true, "교환{site} {detail} 을 사용하도록 요청하셨습니다.", "사이트"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Обмен баллов{site} Вы запросили обмен баллов на {detail}.", "Сайт"));
        templates.Add(new Template("redemption-request", "other_reward", true, "การแลกรับ{site} คุณได้ขอแลกรับ {detail} แล้ว", "ไซต์"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Penukaran{site} Anda telah mengajukan penukaran {detail}.", "Situs"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Đổi thưởng{site} Bạn đã yêu cầu đổi {detail}.", "Trang web"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Inwisseling{site} Je hebt aangevraagd om {detail} in te wisselen.", "Site"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Εξαργύρωση{site} Υποβάλατε αίτημα εξαργύρωσης για το {detail}.", "Ιστότοπος"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Beváltás{site} {detail} beváltását kérted.", "Webhely"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Wymiana{site} Złożono wniosek o wymianę punktów na {detail}.", "Strona"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Răscumpărare{site} Ați solicitat răscumpărarea {detail}.", "Site"));
        templates.Add(new Template("redemption-request", "other_reward", true, "Kullanım{site} {detail} için iade talebinde bulundunuz.", "Site"));
        // Declined redemptions are marked as income and match only positive amounts. In several
        // languages their title begins with the redemption title, and Read's sign check then skips
        // the two expense redemption events for them.
        templates.Add(new Template("redemption-declined", "other_reward", false, "Redemption Declined{site} Your redemption for {detail} has been declined.", "Site"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "兑换被拒绝{site} 您兑换{detail}的申请已被拒绝。", "站"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "兌換被拒{site} 您兌換 {detail} 的請求已被拒絕。", "網站"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Einlösung abgelehnt{site} Ihre Einlösung für {detail} wurde abgelehnt.", "Seite"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Échange refusé{site} Votre demande d'échange pour {detail} a été refusée.", "Site"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Rimborso rifiutato{site} Il tuo rimborso {detail} è stato rifiutato.", "Sito"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Reembolso rechazado{site} Su canje por {detail} ha sido rechazado.", "Página web"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "引き換えは拒否されました{site} {detail}の引き換えが拒否されました。", "サイト"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Inlösen nekades{site} Din inlösen för {detail} har nekats.", "Webbplats"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Redenção recusada{site} Sua redenção para{detail} foi recusado.", "Site"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "상환 거부됨{site} {detail} 에 대한 교환이 거부되었습니다.", "사이트"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Обмен баллов отклонён{site} Ваш запрос на обмен баллов на {detail} отклонён.", "Сайт"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "การแลกรับถูกปฏิเสธ{site} การแลก {detail} ของคุณถูกปฏิเสธ", "ไซต์"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Penukaran Ditolak{site} Penukaran Anda untuk {detail} telah ditolak.", "Situs"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Đổi thưởng đã bị từ chối{site} Yêu cầu đổi {detail} của bạn đã bị từ chối.", "Trang web"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Inwisseling geweigerd{site} Je inwisseling voor {detail} is geweigerd.", "Site"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Η εξαργύρωση δεν εγκρίθηκε{site} Το αίτημα εξαργύρωσης για το {detail} απορρίφθηκε.", "Ιστότοπος"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Beváltás elutasítva{site} A(z) {detail} beváltási kérelmedet elutasítottuk.", "Webhely"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Odmówiono wymiany{site} Odmówiono realizacji Twojej wymiany na {detail}.", "Strona"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Răscumpărare refuzată{site} Răscumpărarea dumneavoastră pentru {detail} a fost refuzată.", "Site"));
        templates.Add(new Template("redemption-declined", "other_reward", false, "Kullanım Reddedildi{site} {detail} için kullanım talebiniz reddedildi.", "Site"));
        // Profile-violation deductions are expenses carrying model and profile inside
        // parenthesised text. Punctuation differs by language, and all of it is matched literally.
        templates.Add(new Template("profile-deduction", "print_profile", true, "Points Deducted for Profile Violation{site} Points revoked due to Print Profile violation. (Relate Model:{model}, Print Profile: {profile})", "Site"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "打印配置违规积分扣除{site} 因为打印配置违规积分被取消。（相关模型：{model}，打印配置： {profile}）", "站"));
        // Full-width brackets, colons and commas are ordinary literals to the pattern, distinct
        // from their ASCII forms.
        templates.Add(new Template("profile-deduction", "print_profile", true, "因配置違規扣除點數{site} 因列印配置違規而撤銷點數。（相關模型：{model}，列印配置：{profile}）", "網站"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Punkte abgezogen wegen Verstoßes gegen die Profilrichtlinien{site} Punkte aufgrund eines Verstoßes gegen das Druckprofil entzogen. (Bezugsmodell: {model}, Druckprofil: {profile})", "Seite"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Points déduits en cas d'infraction au profil{site} Retrait de points en raison d'une violation du profil d'impression. (Modèle de relation :{model}, Profil d'impression : {profile})", "Site"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Punti detratti per violazione del profilo{site} Punti revocati per violazione del profilo di stampa. (Modello di riferimento: {model}, Profilo di stampa: {profile})", "Sito"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Puntos deducidos por infracción de perfil{site} Puntos revocados debido a una infracción de Print Profile. (Modelo relacionado: {model}, Perfil de impresión:{profile})", "Página web"));
        // ASCII and full-width punctuation are mixed in this one wording, and the pattern keeps
        // each character as written.
        templates.Add(new Template("profile-deduction", "print_profile", true, "プロフィール違反によりポイントが減点されました{site} 造形プロファイル違反によりポイントが取り消されました。(関連モデル:{model} 、造形プロファイル：{profile} ）", "サイト"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Poängavdrag för profil överträdelse{site} Poäng har återkallats på grund av överträdelse av utskriftsprofilen. (Relaterad modell: {model}, utskriftsprofil: {profile})", "Webbplats"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Pontos deduzidos por violação de perfil{site} Pontos revogados devido à violação do Perfil de Impressão. (Modelo Relacionado:{model} , Perfil de impressão:{profile} )", "Site"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "프로필 위반으로 인한 포인트 차감{site} 출력 프로필 위반으로 인해 포인트가 취소되었습니다. (모델 관련:{model} , 출력 프로필:{profile} )", "사이트"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Списание баллов за нарушение правил в профиле{site} Баллы аннулированы из-за нарушения правил в профиле печати. (Связанная модель: {model}, профиль печати: {profile})", "Сайт"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "คะแนนที่ถูกหักจากการละเมิดโปรไฟล์{site} คะแนนถูกเพิกถอนเนื่องจากการละเมิดกฎโปรไฟล์การพิมพ์ (โมเดลที่เกี่ยวข้อง: {model}, โปรไฟล์การพิมพ์: {profile})", "ไซต์"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Poin Dipotong karena Pelanggaran Profil{site} Poin dicabut karena pelanggaran Profil Cetak. (Model Terkait:{model}, Profil Cetak: {profile})", "Situs"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Điểm bị trừ do vi phạm cấu hình{site} Điểm đã bị thu hồi do vi phạm Cấu hình in. (Mô hình liên quan:{model}, Cấu hình in: {profile})", "Trang web"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Punten afgetrokken wegens schending van het profiel{site} Punten ingetrokken vanwege een overtreding van het Printprofiel. (Gerelateerd model: {model}, Printprofiel: {profile})", "Site"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Αφαίρεση πόντων λόγω παράβασης κανόνων προφίλ εκτύπωσης{site} Οι πόντοι ανακλήθηκαν λόγω παράβασης σχετικής με το προφίλ εκτύπωσης. (Σχετικό μοντέλο: {model}, προφίλ εκτύπωσης: {profile})", "Ιστότοπος"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Pontlevonás nyomtatási profillal kapcsolatos szabálysértés miatt{site} A nyomtatási profillal kapcsolatos szabálysértés miatt visszavontuk a pontokat. (Kapcsolódó modell: {model}, nyomtatási profil: {profile})", "Webhely"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Odjęto punkty za naruszenie zasad dotyczących profili{site} Odebrano punkty z powodu naruszenia zasad przez profil druku. (Powiązany model: {model}, profil druku: {profile})", "Strona"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Puncte deduse pentru încălcarea regulilor profilului de imprimare{site} Punctele au fost retrase din cauza încălcării regulilor privind profilul de imprimare. (Model asociat: {model}, profil de imprimare: {profile})", "Site"));
        templates.Add(new Template("profile-deduction", "print_profile", true, "Profil İhlali Nedeniyle Puan Kesintisi{site} Yazdırma Profili ihlali nedeniyle puanlar iptal edildi. (İlgili Model:{model}, Yazdırma Profili: {profile})", "Site"));
        // Exclusive-program removals come as two events with shared titles. This one names a model
        // and a profile and reports print_profile; the one below names only a model and reports
        // other_reward.
        templates.Add(new Template("removed-profile", "print_profile", true, "Removed from Exclusive Program{site} Removed from the exclusive program due to a violation of the rules. Related model {model}, print profile {profile}.", "Site"));
        templates.Add(new Template("removed-profile", "print_profile", true, "已从独家计划中移除{site} 由于违反规则，您的作品已从独家计划中移除。模型{model}, 打印配置{profile}。", "站"));
        templates.Add(new Template("removed-profile", "print_profile", true, "已從專屬計畫移除{site} 因違反規則已被從專屬計畫移除。相關模型 {model}，列印配置 {profile}。", "網站"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Aus dem Exklusivprogramm entfernt{site} Wegen eines Verstoßes gegen die Regeln aus dem Exklusivprogramm entfernt. Zugehöriges Modell {model}, Druckprofil {profile}.", "Seite"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Retiré du Programme Exclusif{site} Retiré du programme exclusif en raison d'une violation des règles. Modèle {model}, profil d'impression {profile}.", "Site"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Rimosso dal programma esclusivo{site} Rimosso dal programma esclusivo a causa di una violazione delle regole. Modello correlato {model}, profilo di stampa {profile}.", "Sito"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Eliminado del Programa Exclusivo{site} Eliminado del programa exclusivo debido a una infracción de las normas. Modelo relacionado {model}, perfil de impresión {profile}.", "Página web"));
        templates.Add(new Template("removed-profile", "print_profile", true, "MW限定プログラムから削除{site} ルール違反のため、独占プログラムから削除されました。関連モデル{model}、造形プロファイル{profile}。", "サイト"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Borttagen från det exklusiva programmet{site} Borttagen från det exklusiva programmet på grund av brott mot reglerna. Relaterad modell {model}, tryckprofil {profile}.", "Webbplats"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Removido do Programa Exclusivo{site} Removido do programa exclusivo devido a uma violação das regras. Modelo relacionado{model} , perfil de impressão{profile} .", "Site"));
        templates.Add(new Template("removed-profile", "print_profile", true, "독점 프로그램에서 제거됨{site} 규칙 위반으로 독점 프로그램에서 제외되었습니다. 관련 모델 {model}, 출력 프로필 {profile}", "사이트"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Исключение из программы эксклюзивных моделей{site} Исключено из программы эксклюзивных моделей за нарушение правил. Связанная модель: {model}, профиль печати: {profile}.", "Сайт"));
        templates.Add(new Template("removed-profile", "print_profile", true, "ถูกลบออกจากโปรแกรมพิเศษ{site} ถูกนำออกจากโปรแกรมเอ็กซ์คลูซีฟเนื่องจากละเมิดกฎ โมเดลที่เกี่ยวข้อง {model}, โปรไฟล์การพิมพ์ {profile}", "ไซต์"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Dihapus dari Program Eksklusif{site} Dihapus dari program eksklusif karena pelanggaran aturan. Model terkait {model}, profil cetak {profile}.", "Situs"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Đã bị loại khỏi Chương trình độc quyền{site} Đã bị loại khỏi chương trình độc quyền do vi phạm quy tắc. Mô hình liên quan {model}, cấu hình in {profile}.", "Trang web"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Verwijderd uit Exclusief Programma{site} Verwijderd uit het exclusieve programma vanwege een overtreding van de regels. Gerelateerd model {model}, printprofiel {profile}.", "Site"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Αφαίρεση από το Πρόγραμμα αποκλειστικών μοντέλων{site} Αφαιρέθηκε από το Πρόγραμμα αποκλειστικών μοντέλων λόγω παραβίασης των κανόνων. Σχετικό μοντέλο {model}, προφίλ εκτύπωσης {profile}.", "Ιστότοπος"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Eltávolítva az exkluzív programból{site} Eltávolítva az exkluzív programból szabálysértés miatt. Kapcsolódó modell: {model}, nyomtatási profil: {profile}.", "Webhely"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Usunięto z programu modeli ekskluzywnych{site} Usunięto z programu modeli ekskluzywnych z powodu naruszenia zasad. Powiązany model: {model}, profil druku: {profile}.", "Strona"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Eliminat din programul exclusiv{site} Eliminat din programul exclusiv din cauza unei încălcări a regulilor. Model asociat {model}, profil de imprimare {profile}.", "Site"));
        templates.Add(new Template("removed-profile", "print_profile", true, "Özel Programdan Çıkarıldı{site} Kuralları ihlal ettiği gerekçesiyle özel programdan çıkarıldı. İlgili model {model}, yazdırma profili {profile}.", "Site"));
        // With only {model}, these removals need an empty or null profile argument. A non-empty
        // profile would be compared with the empty profile group and fail.
        templates.Add(new Template("removed-model", "other_reward", true, "Removed from Exclusive Program{site} Your model {model} has been removed from the exclusive program due to a violation of the rules.", "Site"));
        templates.Add(new Template("removed-model", "other_reward", true, "已从独家计划中移除{site} 由于违反规定，您的模型{model}已从独家计划中删除。", "站"));
        templates.Add(new Template("removed-model", "other_reward", true, "已從專屬計畫移除{site} 您的模型 {model} 因違反規則已被移出獨家計畫。", "網站"));
        templates.Add(new Template("removed-model", "other_reward", true, "Aus dem Exklusivprogramm entfernt{site} Ihr Modell {model} wurde aufgrund eines Verstoßes gegen die Regeln aus dem Exklusivprogramm entfernt.", "Seite"));
        templates.Add(new Template("removed-model", "other_reward", true, "Retiré du Programme Exclusif{site} Votre modèle {model} a été retiré du programme exclusif en raison d'une violation des règles.", "Site"));
        templates.Add(new Template("removed-model", "other_reward", true, "Rimosso dal programma esclusivo{site} Il tuo modello {model} è stato rimosso dal programma esclusivo a causa di una violazione delle regole.", "Sito"));
        templates.Add(new Template("removed-model", "other_reward", true, "Eliminado del Programa Exclusivo{site} Su modelo {model} ha sido retirado del programa exclusivo debido a una infracción de las normas.", "Página web"));
        templates.Add(new Template("removed-model", "other_reward", true, "MW限定プログラムから削除{site} モデル{model} 、ルール違反によりMW限定プログラムから削除されました。", "サイト"));
        templates.Add(new Template("removed-model", "other_reward", true, "Borttagen från det exklusiva programmet{site} Din modell {model} har tagits bort från det exklusiva programmet på grund av ett brott mot reglerna.", "Webbplats"));
        templates.Add(new Template("removed-model", "other_reward", true, "Removido do Programa Exclusivo{site} Seu modelo{model} foi removido do programa exclusivo devido a uma violação das regras.", "Site"));
        templates.Add(new Template("removed-model", "other_reward", true, "독점 프로그램에서 제거됨{site} 귀하의 모델 {model} 이 규칙 위반으로 인해 독점 프로그램에서 삭제되었습니다.", "사이트"));
        templates.Add(new Template("removed-model", "other_reward", true, "Исключение из программы эксклюзивных моделей{site} Ваша модель {model} исключена из программы эксклюзивных моделей за нарушение правил.", "Сайт"));
        templates.Add(new Template("removed-model", "other_reward", true, "ถูกลบออกจากโปรแกรมพิเศษ{site} โมเดล {model} ของคุณถูกนำออกจากโปรแกรมเอ็กซ์คลูซีฟเนื่องจากละเมิดกฎ", "ไซต์"));
        templates.Add(new Template("removed-model", "other_reward", true, "Dihapus dari Program Eksklusif{site} Model {model} Anda telah dihapus dari program eksklusif karena pelanggaran aturan.", "Situs"));
        templates.Add(new Template("removed-model", "other_reward", true, "Đã bị loại khỏi Chương trình độc quyền{site} Mô hình {model} của bạn đã bị xóa khỏi chương trình độc quyền do vi phạm các quy tắc.", "Trang web"));
        templates.Add(new Template("removed-model", "other_reward", true, "Verwijderd uit Exclusief Programma{site} Je model {model} is verwijderd uit het exclusieve programma vanwege een overtreding van de regels.", "Site"));
        templates.Add(new Template("removed-model", "other_reward", true, "Αφαίρεση από το Πρόγραμμα αποκλειστικών μοντέλων{site} Το μοντέλο σας {model} αφαιρέθηκε από το Πρόγραμμα αποκλειστικών μοντέλων λόγω παραβίασης των κανόνων.", "Ιστότοπος"));
        templates.Add(new Template("removed-model", "other_reward", true, "Eltávolítva az exkluzív programból{site} A(z) {model} modelledet a szabályok megsértése miatt eltávolítottuk az exkluzív programból.", "Webhely"));
        templates.Add(new Template("removed-model", "other_reward", true, "Usunięto z programu modeli ekskluzywnych{site} Twój model {model} został usunięty z programu modeli ekskluzywnych z powodu naruszenia zasad.", "Strona"));
        templates.Add(new Template("removed-model", "other_reward", true, "Eliminat din programul exclusiv{site} Modelul dumneavoastră {model} a fost eliminat din programul exclusiv din cauza unei încălcări a regulilor.", "Site"));
        templates.Add(new Template("removed-model", "other_reward", true, "Özel Programdan Çıkarıldı{site} Modeliniz {model} kuralları ihlal ettiği için özel programdan çıkarıldı.", "Site"));
        // Course completions carry the course name in detail and need an empty model.
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} You completed course {detail}", "Site"));
        templates.Add(new Template("academy", "other_reward", false, "拓竹学院{site} 你完成了课程{detail}", "站"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu 學苑{site} 您已完成課程 {detail}", "網站"));
        // Titles across languages differ, so wordings for one event can fall into different
        // first-character buckets.
        templates.Add(new Template("academy", "other_reward", false, "Bambu Lab Academy{site} Sie haben den Kurs {detail} abgeschlossen.", "Seite"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} Vous avez terminé le Cours {detail}", "Site"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} Hai completato il corso {detail}", "Sito"));
        templates.Add(new Template("academy", "other_reward", false, "Academia Bambú{site} Ha completado el curso {detail}", "Página web"));
        templates.Add(new Template("academy", "other_reward", false, "バンブーアカデミー{site} コース「{detail}」を修了しました。", "サイト"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} Du genomförde kursen{detail}", "Webbplats"));
        templates.Add(new Template("academy", "other_reward", false, "Academia de Bambu{site} Você concluiu o curso{detail}", "Site"));
        // The detail here follows a complete fixed sentence and runs to the end of the body.
        templates.Add(new Template("academy", "other_reward", false, "Bambu 아카데미{site} 코스를 완료했습니다. {detail}", "사이트"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} Вы завершили курс {detail}", "Сайт"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} คุณเรียนหลักสูตร {detail} สำเร็จแล้ว", "ไซต์"));
        templates.Add(new Template("academy", "other_reward", false, "Akademi Bambu{site} Anda telah menyelesaikan kursus {detail}", "Situs"));
        templates.Add(new Template("academy", "other_reward", false, "Học viện Bambu{site} Bạn đã hoàn tất khóa học {detail}", "Trang web"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Academy{site} Je hebt de cursus {detail} afgerond", "Site"));
        templates.Add(new Template("academy", "other_reward", false, "Ακαδημία Bambu{site} Ολοκληρώσατε το μάθημα {detail}", "Ιστότοπος"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu akadémia{site} Befejezted a(z) {detail} kurzust", "Webhely"));
        templates.Add(new Template("academy", "other_reward", false, "Akademia Bambu{site} Ukończono kurs {detail}", "Strona"));
        templates.Add(new Template("academy", "other_reward", false, "Academia Bambu{site} Ați finalizat cursul {detail}", "Site"));
        templates.Add(new Template("academy", "other_reward", false, "Bambu Akademi{site} {detail} kursunu tamamladınız", "Site"));
        // Export rewards keep the tool text in detail. Like courses, they match only with an empty
        // model.
        templates.Add(new Template("makerlab", "other_reward", false, "Created MakerLab Models{site} Exported a model with {detail}", "Site"));
        templates.Add(new Template("makerlab", "other_reward", false, "创建了 MakerLab 模型{site} 使用 {detail} 导出了一个模型", "站"));
        templates.Add(new Template("makerlab", "other_reward", false, "建立 MakerLab 模型{site} 匯出含 {detail} 的模型", "網站"));
        templates.Add(new Template("makerlab", "other_reward", false, "Erstellen Sie ein MakerLab-Modell{site} Exportierte ein Modell mit {detail}", "Seite"));
        templates.Add(new Template("makerlab", "other_reward", false, "Modèles MakerLab créés{site} Modèle exporté avec {detail}", "Site"));
        templates.Add(new Template("makerlab", "other_reward", false, "Crea MakerLab Model{site} Esporta un modello con {detail}", "Sito"));
        templates.Add(new Template("makerlab", "other_reward", false, "Modelos MakerLab creados{site} Modelo exportado con {detail}", "Página web"));
        // The detail follows the fixed text with no space, so anything the page puts there becomes
        // part of the captured detail.
        templates.Add(new Template("makerlab", "other_reward", false, "MakerLabモデルの作成{site} モデルをエクスポートしました{detail}", "サイト"));
        templates.Add(new Template("makerlab", "other_reward", false, "Skapa en MakerLab modell{site} Exportera en modell med {detail}", "Webbplats"));
        templates.Add(new Template("makerlab", "other_reward", false, "Modelos MakerLab criados{site} Exportou um modelo com{detail}", "Site"));
        templates.Add(new Template("makerlab", "other_reward", false, "생성된 메이커랩 모델{site} 다음을 사용하여 모델을 내보냈습니다. {detail}", "사이트"));
        templates.Add(new Template("makerlab", "other_reward", false, "Создание моделей в MakerLab{site} Модель экспортирована с помощью {detail}", "Сайт"));
        templates.Add(new Template("makerlab", "other_reward", false, "โมเดล MakerLab ที่สร้างแล้ว{site} ส่งออกโมเดลด้วย {detail}", "ไซต์"));
        templates.Add(new Template("makerlab", "other_reward", false, "Model MakerLab yang Dibuat{site} Mengekspor model dengan {detail}", "Situs"));
        templates.Add(new Template("makerlab", "other_reward", false, "Mô hình MakerLab đã tạo{site} Đã xuất một mô hình với {detail}", "Trang web"));
        templates.Add(new Template("makerlab", "other_reward", false, "Gemaakte MakerLab-modellen{site} Een model geëxporteerd met {detail}", "Site"));
        templates.Add(new Template("makerlab", "other_reward", false, "Μοντέλα που δημιουργήθηκαν με το MakerLab{site} Εξαγάγατε ένα μοντέλο με το {detail}", "Ιστότοπος"));
        templates.Add(new Template("makerlab", "other_reward", false, "Létrehozott MakerLab modellek{site} Modell exportálva ezzel: {detail}", "Webhely"));
        templates.Add(new Template("makerlab", "other_reward", false, "Utworzone modele MakerLab{site} Wyeksportowano model za pomocą {detail}", "Strona"));
        templates.Add(new Template("makerlab", "other_reward", false, "Modele MakerLab create{site} Ați exportat un model cu {detail}", "Site"));
        templates.Add(new Template("makerlab", "other_reward", false, "MakerLab Modelleri Oluşturuldu{site} {detail} ile bir model dışa aktarıldı.", "Site"));
        // Upload rewards name the published model, so the caller's model must equal the captured
        // name. They report other_reward rather than model_reward.
        templates.Add(new Template("upload", "other_reward", false, "Upload a Model{site} Published a new model {model}", "Site"));
        templates.Add(new Template("upload", "other_reward", false, "上传模型{site} 发布了新模型 {model}", "站"));
        templates.Add(new Template("upload", "other_reward", false, "上傳模型{site} 已發布新模型 {model}", "網站"));
        templates.Add(new Template("upload", "other_reward", false, "Ein Modell hochladen{site} Ein neues Modell veröffentlicht {model}", "Seite"));
        templates.Add(new Template("upload", "other_reward", false, "Téléverser un Modèle{site} A publié un nouveau modèle {model}", "Site"));
        templates.Add(new Template("upload", "other_reward", false, "Carica un modello{site} Pubblicato un nuovo modello {model}", "Sito"));
        templates.Add(new Template("upload", "other_reward", false, "Subir un modelo{site} Publicó un nuevo modelo {model}", "Página web"));
        // The model follows the fixed text directly, so the captured name must equal the caller's
        // model with no leading space.
        templates.Add(new Template("upload", "other_reward", false, "モデルをアップロード{site} 新しいモデルを公開しました{model}", "サイト"));
        templates.Add(new Template("upload", "other_reward", false, "Ladda upp en modell{site} Publicerat en ny modell {model}", "Webbplats"));
        templates.Add(new Template("upload", "other_reward", false, "Carregar um modelo{site} Publicou um novo modelo{model}", "Site"));
        templates.Add(new Template("upload", "other_reward", false, "모델 업로드{site} 새 모델 게시 {model}", "사이트"));
        templates.Add(new Template("upload", "other_reward", false, "Загрузка модели{site} Опубликована новая модель {model}", "Сайт"));
        templates.Add(new Template("upload", "other_reward", false, "อัปโหลดโมเดล{site} เผยแพร่โมเดลใหม่ {model}", "ไซต์"));
        templates.Add(new Template("upload", "other_reward", false, "Unggah Model{site} Menerbitkan model baru {model}", "Situs"));
        templates.Add(new Template("upload", "other_reward", false, "Tải lên mô hình{site} Đã đăng một mô hình mới {model}", "Trang web"));
        templates.Add(new Template("upload", "other_reward", false, "Een model uploaden{site} Een nieuw model {model} gepubliceerd", "Site"));
        templates.Add(new Template("upload", "other_reward", false, "Μεταφόρτωση μοντέλου{site} Δημοσιεύτηκε νέο μοντέλο {model}", "Ιστότοπος"));
        templates.Add(new Template("upload", "other_reward", false, "Modell feltöltése{site} Új modell közzétéve: {model}", "Webhely"));
        templates.Add(new Template("upload", "other_reward", false, "Prześlij model{site} Opublikowano nowy model {model}", "Strona"));
        templates.Add(new Template("upload", "other_reward", false, "Încărcați un model{site} A publicat un model nou {model}", "Site"));
        templates.Add(new Template("upload", "other_reward", false, "Model Yükle{site} Yeni bir model {model} yayınlandı", "Site"));
        // These have no placeholder other than {site}, so the whole body is fixed text and every
        // capture element in the identity stays empty.
        templates.Add(new Template("personal-profile", "other_reward", false, "Completed Personal Profile{site} Personal profile completed.", "Site"));
        templates.Add(new Template("personal-profile", "other_reward", false, "已填写个人资料{site} 已填写个人资料。", "站"));
        // Some wordings end without a period. The end anchor then requires the body to stop
        // exactly where the format does.
        templates.Add(new Template("personal-profile", "other_reward", false, "完成個人資料{site} 已完成個人資料", "網站"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Persönliches Profil vervollständigt{site} Persönliches Profil vervollständigt", "Seite"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Informations Personnelles Complétées{site} Profil personnel complété.", "Site"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Profilo personale completato{site} Profilo personale completato.", "Sito"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Perfil personal completado{site} Perfil personal completado.", "Página web"));
        templates.Add(new Template("personal-profile", "other_reward", false, "個人プロファイルが完成した{site} 個人プロフィールを完成した", "サイト"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Slutförd personlig profil{site} Personlig profil slutförd.", "Webbplats"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Perfil pessoal preenchido{site} Perfil pessoal concluído.", "Site"));
        templates.Add(new Template("personal-profile", "other_reward", false, "개인 프로필 작성 완료{site} 개인 프로필이 완료되었습니다.", "사이트"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Заполненный личный профиль{site} Личный профиль заполнен.", "Сайт"));
        templates.Add(new Template("personal-profile", "other_reward", false, "โปรไฟล์ส่วนตัวเสร็จสมบูรณ์{site} โปรไฟล์ส่วนตัวเสร็จสมบูรณ์แล้ว", "ไซต์"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Profil Pribadi Selesai{site} Profil pribadi selesai.", "Situs"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Đã hoàn thành Hồ sơ cá nhân{site} Hồ sơ cá nhân đã hoàn tất.", "Trang web"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Voltooid persoonlijk profiel{site} Persoonlijk profiel voltooid.", "Site"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Το προσωπικό προφίλ συμπληρώθηκε{site} Το προσωπικό προφίλ συμπληρώθηκε.", "Ιστότοπος"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Személyes profil kitöltve{site} Személyes profil kitöltve.", "Webhely"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Uzupełniono Profil osobisty{site} Uzupełniono profil osobisty.", "Strona"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Profil personal completat{site} Profil personal completat.", "Site"));
        templates.Add(new Template("personal-profile", "other_reward", false, "Tamamlanmış Kişisel Profil{site} Kişisel profil tamamlandı.", "Site"));
        // This order is the order candidates are tried within each bucket. Read compares all
        // matching candidates, so the returned identity does not depend on it.
        return templates.ToArray();
    }
}
