/*
 * Backs a screen that adds a new session or edits an existing one. The first constructor takes a
 * sport and session type for a new session. The second rebuilds both from an existing session,
 * looking the sport up by name in SportDataStore. GetAllowedSportParams builds parameter objects
 * from the sport's list for the session type, and GetDefaultSportParamsFromAllowedSportParams then
 * picks from that list the ones named as defaults. Add and edit requests are forwarded to
 * SessionDataStore, and the outcome is reported by toast.
 */
using System;
using System.Collections.Generic;

using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.Services;

using Xamarin.Forms;

using CallaDex;

namespace RalreRel.ViewModels
{
	public class AddOrEditSessionViewModel
	{
		/// <summary>
		/// Set once by either constructor, and both public sport getters read through it.
		/// </summary>
		private readonly OneSportConfiguration Sport;
		public SessionType SessionType { get; private set; }
		public OneSession SessionToEdit { get; private set; }

		public AddOrEditSessionViewModel(OneSportConfiguration parSport, SessionType parSessionType)
		{
			this.Sport = parSport;
			this.SessionType = parSessionType;

			// A null SessionToEdit marks add mode.
			this.SessionToEdit = null;
		}

		public AddOrEditSessionViewModel(OneSession parSession)
		{
			SportDataStore sportDatastore = DependencyService.Get<SportDataStore>();
			// Edit mode depends on the data store still resolving the session's sport name.
			this.Sport = sportDatastore.GetSportByName(parSession.sport);
			this.SessionType = parSession.session_type;
			this.SessionToEdit = parSession;
		}

		public string sport_texture
		{
			get
			{
				return this.Sport.texture;
			}
		}

		public OneSportConfiguration sport
		{
			get
			{
				return this.Sport;
			}
		}

		public List<ISportParameter> GetAllowedSportParams()
		{
			List<string> listSportParams = null;

			// Only Training and Competition have parameter lists, so any other type logs a message
			// and passes a null list on to the helper.
			switch (this.SessionType)
			{
				case SessionType.Training:
					listSportParams = this.Sport.training_session_params;
					break;
				case SessionType.Competition:
					listSportParams = this.Sport.compet_session_params;
					break;
				default:
					System.Console.WriteLine("GetAllowedSportParams -> Invalid session type");
					break;
			}

			// The helper fills allowedSportParams through its out parameter, and that list is
			// returned as produced.
			SportGenericPropertiesHelper.GenerateDefaultParamsFromProperties(listSportParams, out List<ISportParameter> allowedSportParams);
			return allowedSportParams;
		}

		/// <summary>
		/// Returns the entries of parAllowedSportParams named in the sport's default list, in that
		/// list's order, reusing the same instances. Example: allowed [A, B, C] with defaults [C,
		/// X] gives [C], and X is logged as not found.
		/// </summary>
		public List<ISportParameter> GetDefaultSportParamsFromAllowedSportParams(List<ISportParameter> parAllowedSportParams)
		{
			List<string> listNames = null;

			// Generate a dictionnary to have a fast way to get the good reference of ISportParameter
			Dictionary<string, ISportParameter> sourceDictionnary = new Dictionary<string, ISportParameter>();
			foreach (ISportParameter sportParameter in parAllowedSportParams)
			{
				// Dictionary.Add throws if two allowed parameters share a name, so names must be
				// unique.
				sourceDictionnary.Add(sportParameter.GetParameterName(), sportParameter);
			}

			switch (this.SessionType)
			{
				case SessionType.Training:
					listNames = this.Sport.training_default_session_params;
					break;
				case SessionType.Competition:
					listNames = this.Sport.compet_default_session_params;
					break;
				default:
					System.Console.WriteLine("GetDefaultSportParams -> Invalid session type");
					break;
			}

			List<ISportParameter> listResult = new List<ISportParameter>();
			// An unknown session type leaves listNames null and yields an empty list.
			if (listNames != null)
			{
				// Pre-sized to the number of default names, though fewer entries are added when
				// names are missing.
				listResult.Capacity = listNames.Count;
				foreach (String itemName in listNames)
				{
					bool bFound = sourceDictionnary.TryGetValue(itemName, out ISportParameter sportParameter);
					if (bFound)
					{
						listResult.Add(sportParameter);
					}
					else
					{
						System.Console.WriteLine(String.Format("GetDefaultSportParamsFromAllowedSportParams failed to find allowed parameter name with name {0}", itemName));
					}
				}
			}

			return listResult;
		}

		public async System.Threading.Tasks.Task RequestAddNewSession(OneSession parSession)
		{
			SessionDataStore sessionDataStore = DependencyService.Get<SessionDataStore>();
			IToastManager toastManager = DependencyService.Get<IToastManager>();

			string errorMessage = string.Empty;

			bool bHaveSucceeded = false;
			(bHaveSucceeded, errorMessage) = await sessionDataStore.RequestAddNewSession(parSession);

			if (!bHaveSucceeded)
			{
				// The store's error text is embedded in the localised failure format.
				toastManager.LongAlert(String.Format(Localisation.ErrorFailedToAddNewSessionFormat, errorMessage));
			}
			else
			{
				string successInfo = Localisation.SessionAddedToCalendar;

				// If date is in past, announce in toast that session is added to historic !
				if (DateAndHourTimeConstraintHelper.GetDateTimeConstraintForDate(parSession.date) == DateAndHourTimeConstraint.PastDate)
				{
					successInfo = Localisation.SessionAddedToHistoric;
				}
				toastManager.LongAlert(successInfo);
			}
		}

		/// <summary>
		/// Unlike the add path, a successful edit shows no toast; only a failure is logged and its
		/// raw error text shown.
		/// </summary>
		public async System.Threading.Tasks.Task RequestValidateEditedSession(OneSession parSession)
		{
			SessionDataStore sessionDataStore = DependencyService.Get<SessionDataStore>();

			string errorMessage = string.Empty;

			bool bHaveSucceeded = false;
			(bHaveSucceeded, errorMessage) = await sessionDataStore.RequestValidateEditedSession(parSession);

			// As when adding, an edit failure is told by toast.
			if (!bHaveSucceeded)
			{
				System.Console.WriteLine(String.Format("Failed to update session, error message is {0}", errorMessage));
				DependencyService.Get<IToastManager>().LongAlert(errorMessage);
			}
		}
	}
}
