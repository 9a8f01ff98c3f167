/*
 * Front builds a Latin identifier one character at a time. A Russian letter is replaced through
 * the letters table, an ASCII letter, digit or underscore is kept, and any other character is
 * dropped. An empty name gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace WorkWithBD
{
    /// <summary>
    /// Транслитерация русского имени в латинский идентификатор.
    /// </summary>
    public static class transliteration
    {
        private static readonly Dictionary<char, string> letters = new Dictionary<char, string>
        {
            {'а', "a"}, {'б', "b"}, {'в', "v"}, {'г', "g"}, {'д', "d"}, {'е', "e"}, {'ё', "yo"}, {'ж', "zh"},
            {'з', "z"}, {'и', "i"}, {'й', "j"}, {'к', "k"}, {'л', "l"}, {'м', "m"}, {'н', "n"}, {'о', "o"},
            {'п', "p"}, {'р', "r"}, {'с', "s"}, {'т', "t"}, {'у', "u"}, {'ф', "f"}, {'х', "x"}, {'ц', "c"},
            {'ч', "ch"}, {'ш', "sh"}, {'щ', "shh"}, {'ъ', ""}, {'ы', "y"}, {'ь', ""}, {'э', "e"}, {'ю', "yu"},
            {'я', "ya"}
        };

        /// <summary>
        /// Проживающие - Prozhivayushhie, ЖурналНачисленийИОплат - ZHurnalNachislenijIOplat.
        /// Латинские буквы, цифры и подчёркивание остаются, прочие знаки отбрасываются.
        /// </summary>
        public static string Front(string name)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in name)
            {
                string latin;
                // The lookup uses the lower-case form, so one table serves both cases. An
                // upper-case letter gets its whole Latin string in capitals, so Ж gives "ZH" and
                // Щи gives "SHHi". ъ and ь map to "" and vanish.
                if (letters.TryGetValue(char.ToLower(c), out latin))
                    result.Append(char.IsUpper(c) ? latin.ToUpper() : latin);
                else if ((c < 128 && char.IsLetterOrDigit(c)) || c == '_')
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
