/*
 * A Xamarin.Forms grid where the user enters a rank and a competitor count for one named sport
 * parameter of a session section. The constructor fills both entries and subscribes to their
 * Unfocused events. When either entry loses focus and both values are valid, the view passes
 * itself to SportParamUpdateMessage to send an update.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CallaDex;
namespace RalreRel.Views.SportParams
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RankSportParameter : Grid, IViewSportParameter
	{
		public int SessionSectionId { get; private set; }
		public string SportParameterName { get; private set; }

		public RankSportParameter(int parSessionSectionId, string parSportParameterName, int parCurrentRank, int parNbCompetitors)
		{
			InitializeComponent();

			SessionSectionId = parSessionSectionId;
			SportParameterName = parSportParameterName;

			UserRankEntry.SetFloatForbidden();
			NbCompetitorsEntry.SetFloatForbidden();

			SetViewValue(parCurrentRank, parNbCompetitors);
			UserRankEntry.Unfocused += EntryValues_Unfocused;
			NbCompetitorsEntry.Unfocused += EntryValues_Unfocused;
		}

		void EntryValues_Unfocused(object parSender, FocusEventArgs parArgs)
		{
			// An update is sent only when both entries are valid, so a pair that is partly edited
			// or invalid is not passed on.
			if (IsViewValueValid())
			{
				SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
			}
		}

		public int GetUserRank()
		{
			return UserRankEntry.GetViewValueAsInt();
		}

		public int GetNbCompetitors()
		{
			return NbCompetitorsEntry.GetViewValueAsInt();
		}

		public void SetViewValue(int parCurrentRank, int parNbCompetitors)
		{
			UserRankEntry.Text = parCurrentRank.ToString();
			NbCompetitorsEntry.Text = parNbCompetitors.ToString();
		}
		public bool IsViewValueValid()
		{
			// Each entry is checked on its own, so a rank larger than the competitor count still
			// passes here.
			return ((UserRankEntry.IsViewValueValid()) && (NbCompetitorsEntry.IsViewValueValid()));
		}
	}

}
