/*
 * Backs a screen that either creates or edits a competition. Passing a competition to the
 * constructor selects edit mode, and that stored reference is the only state kept. Services are
 * looked up through DependencyService on every call. Add and update requests go to
 * CompetitionDataStore, show a long toast only when the status is a success, and hand the status
 * and competition id back unchanged so the caller can react to failures.
 */
using System;
using System.Threading.Tasks;

using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;

using Xamarin.Forms;

using CallaDex;
using System.Net;

namespace RalreRel.ViewModels
{
	public class AddOrEditCompetitionViewModel
	{
		public AddOrEditCompetitionViewModel()
		{
		}

		/// <summary>
		/// Passing null here gives the same add mode as the parameterless constructor, because both
		/// mode flags only test CompetitionEdited against null.
		/// </summary>
		public AddOrEditCompetitionViewModel(OneCompetition parCompetition)
		{
			this.CompetitionEdited = parCompetition;
		}

		public OneCompetition CompetitionEdited { get; private set; }

		/// <summary>
		/// IsEditingCompetition and IsAddingCompetition are always opposite, since both are derived
		/// from the same null test.
		/// </summary>
		public bool IsEditingCompetition
		{
			get
			{
				return this.CompetitionEdited != null;
			}
		}

		public bool IsAddingCompetition
		{
			get
			{
				return this.CompetitionEdited == null;
			}
		}

		/// <summary>
		/// Counts as connected once the network manager no longer needs client credentials.
		/// </summary>
		public bool IsConnected()
		{
			NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();

			return !networkConnectionManager.NeedClientCredentials();
		}

		public async Task<OneUserInfo> GetLocalUserInfos()
		{
			NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();
			string userIdStr = networkConnectionManager.GetLocalUserId();
			// An empty local id means no known local user, so null is returned without querying
			// the store, and callers must handle null.
			if (userIdStr.Length == 0)
			{
				return null;
			}

			UserInfoDataStore userInfoDataStore = DependencyService.Get<UserInfoDataStore>();

			(OneUserInfo result, _) = await userInfoDataStore.GetUserInfo(userIdStr, true);
			// Only the user info is kept from the store's tuple, and its second element is
			// discarded.
			return result;
		}

		public async Task<(HttpStatusCode, string)> RequestAddCompetition(OneCompetition parCompetition)
		{
			CompetitionDataStore competitionDataStore = DependencyService.Get<CompetitionDataStore>();

			(HttpStatusCode httpStatusCode, string competId) = await competitionDataStore.RequestAddCompetition(parCompetition);

			// Non-success statuses show nothing here and are left to the caller through the
			// returned status.
			if (HttpStatusCodeHelper.IsSuccessStatusCode(httpStatusCode))
			{
				IToastManager toastManager = DependencyService.Get<IToastManager>();

				string infoMessageAfterSending = Localisation.CompetAddedToDatabase;
				// A success status that the helper does not count as upload success switches to
				// the failed-upload message, with the status inserted as its integer value.
				if (!HttpStatusCodeHelper.IsUploadFileSuccess(httpStatusCode))
				{
					infoMessageAfterSending = String.Format(Localisation.CompetAddedFailedUpload, (int)httpStatusCode);
				}

				toastManager.LongAlert(infoMessageAfterSending);
			}

			return (httpStatusCode, competId);
		}

		public async Task<(HttpStatusCode, string)> RequestUpdateCompetition(OneCompetition parCompetition)
		{
			CompetitionDataStore competitionDataStore = DependencyService.Get<CompetitionDataStore>();

			(HttpStatusCode httpStatusCode, string competId) = await competitionDataStore.RequestUpdateCompetition(parCompetition);

			if (HttpStatusCodeHelper.IsSuccessStatusCode(httpStatusCode))
			{
				IToastManager toastManager = DependencyService.Get<IToastManager>();

				string infoMessageAfterSending = Localisation.CompetUpdatedInDatabase;
				// Same message choice as the add path, but using the update messages.
				if (!HttpStatusCodeHelper.IsUploadFileSuccess(httpStatusCode))
				{
					infoMessageAfterSending = String.Format(Localisation.CompetUpdatedFailedUpload, (int)httpStatusCode);
				}

				toastManager.LongAlert(infoMessageAfterSending);
			}

			return (httpStatusCode, competId);
		}
	}
}
