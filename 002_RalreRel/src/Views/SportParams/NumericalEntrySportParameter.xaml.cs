using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericalEntrySportParameter : EntrySportParameter
    {
        /// <summary>
        /// When false, the text must parse as a whole number; otherwise decimals are accepted.
        /// </summary>
        private bool FloatAllowed;

        public NumericalEntrySportParameter() : base(Views.SessionSectionId.InvalidSectionId, String.Empty, String.Empty, false)
        {
            InitializeComponent();

            FloatAllowed = true;
        }

        public NumericalEntrySportParameter(int parSessionSectionId, string parSportParameterName, float parValue) :
            base(parSessionSectionId, parSportParameterName, parValue.ToString(), false)
        {
            InitializeComponent();

            FloatAllowed = true;
        }

        /// <summary>
        /// This overload forbids decimals, so text such as "2.5" later fails validation.
        /// </summary>
        public NumericalEntrySportParameter(int parSessionSectionId, string parSportParameterName, int parValue) :
            base(parSessionSectionId, parSportParameterName, parValue.ToString(), false)
        {
            InitializeComponent();

            FloatAllowed = false;
        }

        public void SetFloatForbidden()
        {
            FloatAllowed = false;
        }

        public int GetViewValueAsInt()
        {
            // Null or empty text counts as 0; Int32.Parse throws on decimals or non-digit text.
            if (Text == null || Text.Length == 0)
                return 0;
            else
                return Int32.Parse(Text);
        }

        public float GetViewValueAsFloat()
        {
            if (Text == null || Text.Length == 0)
                return 0;
            else
            {
                // Tries the current culture first, then the invariant one: under a comma-decimal
                // culture "2,5" passes the first parse and "2.5" the second.
                try
                {
                    return Single.Parse(Text, NumberStyles.Float);
                }
                catch
                {
                }
                try
                {
                    return Single.Parse(Text, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
                // Text that neither culture accepts gives 0 instead of throwing.
                return 0;
            }
        }

        public void SetViewValue(int parValue)
        {
            SetViewValue(parValue.ToString());
        }

        public void SetViewValue(float parValue)
        {
            // Float formatting follows the current culture, matching the first parse attempt.
            SetViewValue(parValue.ToString());
        }

        /// <summary>
        /// Méthode vérifiant si la valeur présente dans la vue convient au paramètre sportif.
        /// </summary>
        /// <returns><c>true</c> si la valeur présente dans la vue convient au paramètre sportif, sinon <c>false</c>.</returns>
        public override bool IsViewValueValid()
        {
            try
            {
                // A whole number is valid when the getter does not throw; GetViewValueAsFloat
                // gives 0 for text that neither culture reads, so its two parses are tried here.
                if (!FloatAllowed)
                    GetViewValueAsInt();
                else if (Text != null && Text.Length > 0 &&
                         !Single.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float _) &&
                         !Single.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float _))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void EntrySportParameter_Focused(Object parSender, FocusEventArgs parArgs)
        {
            if (parArgs.IsFocused == true)
            {
                // Entrée du support dans le contrôle

                if (Text != null && Text == "0")
                {
                    // La valeur est 0. Pour faciiter la modification de cette zone, on efface le 0 en cliquant dessus.

                    Text = string.Empty;
                }
            }
            else
            {
                // Sortie du focus de la zone de saisie

                if (Text == null || Text.Length == 0)
                {
                    // La zone de saisie est vide. L'utilisateur n'a rien écrit. On rétablit la valeur à zéro.

                    Text = "0";
                }
            }
        }
    }
}
