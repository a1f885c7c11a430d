/*
 * Exposes credit categories by reading them from the CreditsDataStore service each time the
 * property is read.
 */
using System.Collections.Generic;
using RalreRel.Services;
using CallaDex;

using Xamarin.Forms;

namespace RalreRel.ViewModels {
    public class CreditsViewModel {

        public CreditsViewModel() {
        }

        public List<CreditCategory> CreditCategoryItems => DependencyService.Get<CreditsDataStore>().CreditCategoryList;

    }

}
