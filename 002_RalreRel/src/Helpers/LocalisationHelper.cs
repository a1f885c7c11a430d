using System;
using System.Collections.Generic;
using CallaDex;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.Helpers
{
	public class LocalisationHelper
	{
		private const float NbMilesInOneKilometer = 0.621371192f;
        private const float NbFeetsInOneMeter = 3.2808332f;

        private static readonly List<string> AllowedLanguages = new List<string> {"en", "fr"};

		public const string MetreUnit = "metre";
		public const string MileUnit = "mile";
        private const string MetricSystemPreferenceKey = "MetricSystem";
        private static readonly List<string> AllowedMetricSystem = new List<string> { MetreUnit, MileUnit };

        public static double ConvertKmToMiles(double parKm)
		{
			return NbMilesInOneKilometer * parKm;
		}

		/// <summary>
		/// Cheks if the given culture is allowed (valid), and if it's not returns the default one.
		/// </summary>
		/// <returns>The 'IsAllowedCulture_ReturnValidOne".</returns>
		/// <param name="parRequestedCulture">Par requested culture.</param>
		public static string IsAllowedCulture_ReturnValidOne(PlatformCulture parRequestedCulture)
		{
			// Remapped cultures still go through the same allowed-language checks below.
			switch (parRequestedCulture.LanguageCode)
			{

				case "gsw":
					parRequestedCulture = new PlatformCulture("de-CH");
					break;
				case "ms-BN":
				case "ms-MY":
				case "ms-SG":
					parRequestedCulture = new PlatformCulture("ms");
					break;
				case "in-ID":
					parRequestedCulture = new PlatformCulture("id-ID");
					break;
				case "gsw-CH":
					parRequestedCulture = new PlatformCulture("de-CH");
					break;
			}

			if (AllowedLanguages.Contains(parRequestedCulture.PlatformString))
			{
				return parRequestedCulture.PlatformString;
			}
			// When the full culture string is not allowed, its language code alone may still be.
			// The check on inequality keeps a bare code from being tested twice.
			if (parRequestedCulture.LanguageCode != parRequestedCulture.PlatformString && AllowedLanguages.Contains(parRequestedCulture.LanguageCode))
			{
				return parRequestedCulture.LanguageCode;
			}
			// Anything not matched falls back to the first allowed language, so the order of
			// AllowedLanguages decides the default.
			return AllowedLanguages[0];
		}

		// depending of the month number, return the month name in the correct language. Uses shortant version
		public static string LocaliseMonth(int parMonth)
		{
			// A month outside 1 to 12 yields an empty string.
			string retour = string.Empty;
			switch (parMonth)
			{
				case 1:
					retour = Localisation.MonthJanuaryShort;
					break;
				case 2:
					retour = Localisation.MonthFebruaryShort;
					break;
				case 3:
					retour = Localisation.MonthMarchShort;
					break;
				case 4:
					retour = Localisation.MonthAprilShort;
					break;
				case 5:
					retour = Localisation.MonthMayShort;
					break;
				case 6:
					retour = Localisation.MonthJuneShort;
					break;
				case 7:
					retour = Localisation.MonthJulyShort;
					break;
				case 8:
					retour = Localisation.MonthAugustShort;
					break;
				case 9:
					retour = Localisation.MonthSeptemberShort;
					break;
				case 10:
					retour = Localisation.MonthOctoberShort;
					break;
				case 11:
					retour = Localisation.MonthNovemberShort;
					break;
				case 12:
					retour = Localisation.MonthDecemberShort;
					break;
			}

			return retour;
		}

		public static string FormatDateWithDayMonthHourAndMinutes(DateTime parDate)
		{
			// Hour and minute are passed as plain ints, so any zero padding must come from the
			// localised format string.
			return string.Format(Localisation.DateWithDayMonthHourMinuteFormated, parDate.Day, LocaliseMonth(parDate.Month), parDate.Hour, parDate.Minute);
		}

		public static string FormatDateWithDayMonthYearHourAndMinutes(DateTime parDate)
		{
			return string.Format(Localisation.DateWithDayMonthYearHourMinuteFormated, parDate.Day, LocaliseMonth(parDate.Month), parDate.Year, parDate.Hour, parDate.Minute);
		}

		public static string FormatDistanceWithLocalDistanceUnit(float parDistanceInKm)
		{
			string retour = string.Empty;
			switch (GetMetricSystemToUse())
			{
				case MileUnit:
					// The conversion happens before rounding to two decimals, e.g. 10 km gives
					// 6.21 miles.
					retour = string.Format(Localisation.UnitMilesWithOneParameter, Math.Round(ConvertKmToMiles(parDistanceInKm), 2));
					break;
				case MetreUnit:
				default:
					retour = string.Format(Localisation.UnitKilometerWithOneParameter, Math.Round((double)parDistanceInKm, 2));
					break;
			}

			return retour;
		}

		public static string FormatElevationWithLocalDistanceUnit(int parDistanceInMeter)
		{
			string format = string.Empty;
			switch (GetMetricSystemToUse())
			{
				case MetreUnit:
				default:
					format = Localisation.UnitMeterWithOneParameter;
					break;
				case MileUnit:
					// Feet are rounded to whole units and returned here, e.g. 100 m × 3.2808 ≈ 328
					// ft. Metres skip the conversion and are shown as given.
					format = Localisation.UnitFeetWithOneParameter;
					// convert the value in feet
					return string.Format(format, Math.Round(NbFeetsInOneMeter * parDistanceInMeter,0));
			}

			return string.Format(format, (parDistanceInMeter));
		}

        public static string FormatPrice(float parValue, string parCurrencySymbol)
        {
            return string.Format(Localisation.CurrencyValueWithSymbol, parValue, parCurrencySymbol);
        }

        public static string GetMetricSystemToUse()
		{
			// The preference is read afresh on each call, so a unit change applies to the next
			// formatted value without any cache.
			PreferencesManager preferences = DependencyService.Get<PreferencesManager>();
			// retrieve the saved metric system in the preferences. If we can't (as is should be) we just fallback on using the first metric system (metre)
			string retour = preferences.GetPreference<string>(MetricSystemPreferenceKey);
			// A missing or unrecognised saved value resolves to the first entry, metre. Callers
			// therefore only ever get MetreUnit or MileUnit.
			return retour == null || !AllowedMetricSystem.Contains(retour) ? AllowedMetricSystem[0] : retour;
        }

		public static void SetMetricSystemToUse(string parNewMetricSystem)
		{
			// An invalid unit is logged and ignored, and the saved preference is left as it was.
			if (!AllowedMetricSystem.Contains(parNewMetricSystem))
			{
				Console.WriteLine($"Cannot set metric system {parNewMetricSystem} since it is not valid");
				return;
			}

			// save it in the preferences
			PreferencesManager preferences = DependencyService.Get<PreferencesManager>();
			preferences.AddOrUpdatePreference(MetricSystemPreferenceKey, parNewMetricSystem);
		}

		// depending on the distance unit chosen, returns the translated accroding term
		public static string GetDistanceUnitTranslated()
		{
			switch (GetMetricSystemToUse())
			{
				case MetreUnit:
					return Localisation.UnitKilometer;
				case MileUnit:
					return Localisation.UnitMiles;
			}

			// this case is not supposed to happen, but we can still return a value
			return Localisation.UnitKilometer;
		}

		// depending on the elevation unit chosen, returns the translated accroding term
		public static string GetElevationUnitTranslated()
		{
			switch (GetMetricSystemToUse())
			{
				case MetreUnit:
					return Localisation.UnitMeter;
				case MileUnit:
					return Localisation.UnitFeet;
			}

			// this case is not supposed to happen, but we can still return a value
			return Localisation.UnitMeter;
		}

		// depending on the speed unit chosen, returns the translated accroding term
		public static string GetSpeedUnitTranslated()
		{
			switch (GetMetricSystemToUse())
			{
				case MetreUnit:
					return Localisation.UnitKilometerPerHour;
				case MileUnit:
					return Localisation.UnitMilesPerHour;
			}

			// this case is not supposed to happen, but we can still return a value
			return Localisation.UnitKilometerPerHour;
		}
		
		// depending on the speed unit chosen, divides the given speed by the number of miles in one kilometer
		public static float ConvertToDefaultSpeedUnitIFN(float parSpeed)
		{
			float result = parSpeed;
			switch (GetMetricSystemToUse())
			{
				case MetreUnit:
					break;
				case MileUnit:
					// The stored speed is in km/h, so a mile reading is turned back by this
					// division, e.g. 10 mph / 0.621371 ≈ 16.09 km/h. In metre mode the speed
					// passes through unchanged.
					result /= NbMilesInOneKilometer;
					break;
			}

			return result;
		}
		
	}
}
