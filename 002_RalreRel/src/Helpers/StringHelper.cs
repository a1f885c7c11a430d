using System;
using System.Text;

namespace RalreRel.Helpers
{
    /// <summary>
    /// ATTENTION, note portable here because the framework [Notation] is notworking under 
    /// some platforms (need for Unit Test).
    /// </summary>
    public static class StringHelper
    {
        public static string RemoveDiacritics(string parString)
        {
            // FormD splits accented letters into a base letter plus combining marks, which are
            // then dropped. For example, "é" becomes "e".
            var normalizedString = parString.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                var c = normalizedString[i];
                var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            // Recompose what remains so that the output is in normal composed form.
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
