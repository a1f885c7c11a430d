/*
 * Shows a date picker and a time picker that together edit one local date and time for a sport
 * parameter. Each time either picker loses focus, the combined value is checked against the
 * constraint, and a valid value is sent as an update message.
 */
using RalreRel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateAndHourParameter : StackLayout, IViewSportParameter
	{
		public int SessionSectionId { get; private set; }
		public string SportParameterName { get; private set; }
		private readonly DateAndHourTimeConstraint DateConstraint;

		public DateAndHourParameter(int parSessionSectionId, string parSportParameterName, System.DateTime parDateTime, DateAndHourTimeConstraint parDateConstraint)
		{
			this.InitializeComponent();
			this.SessionSectionId = parSessionSectionId;
			this.SportParameterName = parSportParameterName;
			// Only hours, minutes and seconds are carried over, so any milliseconds in the
			// starting value are lost.
			this.TimePicker.Time = new System.TimeSpan(parDateTime.Hour, parDateTime.Minute, parDateTime.Second);
			this.DatePicker.Date = parDateTime;
			this.DateConstraint = parDateConstraint;

			// Both pickers share one handler, so changing either one re-checks the combined value.
			this.TimePicker.Unfocused += this.DateOrTimePicker_Unfocused;
			this.DatePicker.Unfocused += this.DateOrTimePicker_Unfocused;
		}

		private void DateOrTimePicker_Unfocused(object parSender, FocusEventArgs parArgs)
		{
			if (this.IsViewValueValid() == true)
			{
				SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
			}
		}

		public System.DateTime GetDateTime()
		{
			// The day comes from DatePicker and the clock time from TimePicker, marked Local so it
			// compares directly with DateTime.Now.
			return new System.DateTime(
				this.DatePicker.Date.Year,
				this.DatePicker.Date.Month,
				this.DatePicker.Date.Day,
				this.TimePicker.Time.Hours,
				this.TimePicker.Time.Minutes,
				this.TimePicker.Time.Seconds,
				System.DateTimeKind.Local);
		}

		public bool IsViewValueValid()
		{
			System.DateTime theDateTime = this.GetDateTime();

			// FutureDate accepts the present moment or later, while PastDate needs a strictly
			// earlier time. Any other constraint accepts every value.
			if (this.DateConstraint == DateAndHourTimeConstraint.FutureDate)
			{
				return (theDateTime >= System.DateTime.Now);
			}

			if (this.DateConstraint == DateAndHourTimeConstraint.PastDate)
			{
				return (theDateTime < System.DateTime.Now);
			}

			return true;
		}
	}
}
