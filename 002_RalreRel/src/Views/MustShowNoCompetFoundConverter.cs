using RalreRel.ViewModels;
using System;
using System.Globalization;
using System.Text;

namespace RalreRel.Views
{
	// <summary>the "No competition found label will be displayed if and only if the competition list is empty AND we can't load more competitions"</summary>
	class MustShowNoCompetFoundConverter : Converters.DataListEmptyConverter
	{
		/// <summary>
		/// Read on every Convert call.
		/// </summary>
		CompetitionListViewModel ViewModel;

		public MustShowNoCompetFoundConverter(CompetitionListViewModel parViewModel)
		{
			this.ViewModel = parViewModel;
		}

		public override object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
		{
			// prevent "no competition found" to be displayed before the first request has returned
			if (this.ViewModel.LastCompetitionRequest == null)
			{
				// A null request means no search has answered yet, so the label stays hidden even
				// though the list is still empty.
				return false;
			}
			else
			{
				// The base result is cast to bool, so the base converter must return a bool for
				// this value; any other type throws here.
				bool isDataListEmpty = (bool)base.Convert(parValue, parTargetType, parParameter, parCulture);

				// if the data list is not empty, or we have the possibility of loading more competitions, no need to display "No competition found"
				if ((!isDataListEmpty) || (this.ViewModel.CanLoadMoreCompetitionsForLastRequest))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
	}
}
