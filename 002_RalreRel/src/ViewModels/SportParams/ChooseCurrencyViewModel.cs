/*
 * Builds a list of currencies for selection, one entry per English currency name, sorted
 * alphabetically by that name and showing its symbol.
 */
using CallaDex;
using RalreRel.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace RalreRel.ViewModels.SportParams {
    public class ChooseCurrencyViewModel {

        public ObservableRangeCollection<ChooseCurrencyItemViewModel> CurrencyItems { get; private set; }

        public ChooseCurrencyViewModel() {

            CurrencyItems = new ObservableRangeCollection<ChooseCurrencyItemViewModel>();

            // Keys are English currency names and values are symbols; the sorted dictionary both
            // removes duplicates and orders the list.
            SortedDictionary<string, string> symbol_name_map = new SortedDictionary<string, string>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures)) {
                if (!culture.Equals(CultureInfo.InvariantCulture)) {
                    RegionInfo region = new RegionInfo(culture.Name);
                    // When several cultures share a currency, the symbol of the first culture
                    // enumerated is kept and later ones are ignored.
                    if (!(symbol_name_map.ContainsKey(region.CurrencyEnglishName))) {
                        symbol_name_map.Add(region.CurrencyEnglishName, culture.NumberFormat.CurrencySymbol);
                    }
                }
            }

            foreach (KeyValuePair<string, string> nameAndSymbol in symbol_name_map) {
                // The item constructor takes the symbol first and the name second, so the value
                // and then the key are passed.
                CurrencyItems.Add(new ChooseCurrencyItemViewModel(nameAndSymbol.Value, nameAndSymbol.Key));
            }
        }

        public class ChooseCurrencyItemViewModel {

            public string CurrencyFormated { get; private set; }
            public string CurrencySymbol { get; private set; }

            public ChooseCurrencyItemViewModel ( string parCurrencySymbol, string parCurrencyName ) {
                CurrencyFormated = string.Format(Localisation.CurrencyFormat, parCurrencyName, parCurrencySymbol);
                CurrencySymbol = parCurrencySymbol;
            }
        }
    }
}
