/*
 * Decides whether a "no friend found" view shows: false until the friend list view model has made
 * a request, then the base empty-list converter's result.
 */
using RalreRel.ViewModels;
using RalreRel.Views.Converters;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace RalreRel.Views
{
    class MustShowNoFriendFoundConverter : DataListEmptyConverter
    {
        private readonly FriendListViewModel ViewModel;

        public MustShowNoFriendFoundConverter(FriendListViewModel parViewModel) : base()
        {
            this.ViewModel = parViewModel;
        }

        public override object Convert(object parValue, Type parTargetType, object parParameter, CultureInfo parCulture)
        {
            // This keeps the empty message hidden before any request, when the list is empty only
            // because nothing has been loaded yet.
            if (this.ViewModel.HasMadeAtLeastOneRequest == false)
            {
                return false;
            }

            return (bool)base.Convert(parValue, parTargetType, parParameter, parCulture);
        }
    }
}
