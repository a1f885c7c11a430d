/*
 * Describes one text field of a session screen: a field name, plus optionally a sport parameter
 * and its texture name, fixed at construction and read through get-only properties.
 */
using RalreRel.Models.SportParams;

namespace RalreRel.ViewModels
{
    public class OneSessionTextFieldViewModel
    {
        private ISportParameter InternalSportParam;
        private string InternalFieldName;
        private string InternalTextureFieldName;

        public OneSessionTextFieldViewModel(ISportParameter parSportParam, string parFieldName)
        {
            InternalSportParam = parSportParam;
            InternalFieldName = parFieldName;
            // Reads the texture name through SportParam, so the assignment above must come first;
            // a null sport parameter throws here.
            InternalTextureFieldName = SportParam.TextureName;
        }

        /// <summary>
        /// For fields without a sport parameter: SportParam is null and the texture name empty.
        /// </summary>
        public OneSessionTextFieldViewModel(string parFieldName)
        {
            InternalSportParam = null;
            InternalFieldName = parFieldName;
            InternalTextureFieldName = string.Empty;
        }

        public ISportParameter SportParam
        {
            get { return InternalSportParam; }
        }

        public string SessionFieldName
        {
            get { return InternalFieldName; }
        }

        public string SessionTextureFieldName
        {
            get { return InternalTextureFieldName; }
        }
    }
}
