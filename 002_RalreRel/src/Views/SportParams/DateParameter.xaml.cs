using RalreRel.Helpers;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    /// <summary>
    /// Vue qui regroupe les différentes parties d'un paramètre sportif de type "Date"
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateParameter : StackLayout, IViewSportParameter
    {
        /// <summary>
        /// SessionSectionId
        /// </summary>
        public int SessionSectionId { get; private set; }
        /// <summary>
        /// SportParameterName
        /// </summary>
        public string SportParameterName { get; private set; }

        private readonly DateAndHourTimeConstraint DateConstraint;


        /// <summary>
        /// Crée une instance de type DateParameter
        /// </summary>
        /// <param name="parSessionSectionId">parSessionSectionId</param>
        /// <param name="parSportParameterName">parSportParameterName</param>
        /// <param name="parDateTime">parDateTime</param>
        /// <param name="parDateConstraint">parDateConstraint</param>
        public DateParameter(int parSessionSectionId, string parSportParameterName, DateTime parDateTime, DateAndHourTimeConstraint parDateConstraint)
        {
            InitializeComponent();

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;

            DatePicker.Date = parDateTime;

            DateConstraint = parDateConstraint;

            // Changes are reported only when the picker loses focus, not on each date change.
            DatePicker.Unfocused += DatePicker_Unfocused;
        }

        private void DatePicker_Unfocused(object parSender, FocusEventArgs parArgs)
        {
            if (IsViewValueValid())
            {
                // Invalid dates are not reported, so the section keeps the last valid value.
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
            }
        }

        /// <summary>
        /// Retourne la valeur actuellement renseigné
        /// </summary>
        /// <returns>Valeur</returns>
        public DateTime GetDateTime()
        {
            // Only the day is kept; the time is fixed at noon local time.
            return new DateTime(DatePicker.Date.Year, DatePicker.Date.Month, DatePicker.Date.Day, 12, 0, 0, DateTimeKind.Local);
        }

        /// <summary>
        /// Retourne 'true' si le contenu de la vue (des valeurs actuellement renseignées) est valide, 'false' sinon
        /// </summary>
        /// <returns>Valeur booléenne</returns>
        public bool IsViewValueValid()
        {
            DateTime compareDate = GetDateTime();

            switch (DateConstraint)
            {
                case DateAndHourTimeConstraint.FutureDate:
                    // Days are compared, so today counts as future whatever the time.
                    return compareDate.Date >= DateTime.Today;

                case DateAndHourTimeConstraint.PastDate:
                    // Today counts as past too.
                    return compareDate.Date <= DateTime.Today;
            }

            // Any other constraint accepts every date.
            return true;
        }
    }
}
