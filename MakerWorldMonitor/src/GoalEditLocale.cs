/*
 * Maps a language code to the label shown on the goal edit action. The code goes through
 * ObdazoLocale.Normalize, and the English label is used when no row matches.
 */
using System.Collections.Generic;

namespace MakerWorldMonitor
{
    internal static class GoalEditLocale
    {
        internal static string Text(string language)
        {
            // Only codes missing from the table fall back. Edit["EN"] must stay present, or the
            // fallback itself throws KeyNotFoundException.
            return Edit.TryGetValue(ObdazoLocale.Normalize(language), out string? value)
                ? value : Edit["EN"];
        }

        /// <summary>
        /// Lookup ignores case; keys match the codes used in GoalLocale.
        /// </summary>
        private static readonly Dictionary<string, string> Edit = new Dictionary<string, string>(
            System.StringComparer.OrdinalIgnoreCase)
        {
            ["EN"] = "EDIT", ["PL"] = "EDYTUJ", ["DE"] = "ÄNDERN", ["FR"] = "MODIFIER",
            ["ES"] = "EDITAR", ["IT"] = "MODIFICA", ["NL"] = "BEWERKEN", ["SV"] = "ÄNDRA",
            ["HU"] = "SZERKESZT", ["PT-BR"] = "EDITAR", ["RU"] = "ИЗМЕНИТЬ",
            ["JA"] = "編集", ["KO"] = "편집", ["ZH-CN"] = "编辑", ["ZH-TW"] = "編輯",
            ["CS"] = "UPRAVIT", ["UK"] = "ЗМІНИТИ", ["EL"] = "ΕΠΕΞΕΡΓ.", ["RO"] = "EDITEAZĂ",
            ["TH"] = "แก้ไข", ["TR"] = "DÜZENLE", ["VI"] = "SỬA", ["ID"] = "EDIT"
        };
    }
}
