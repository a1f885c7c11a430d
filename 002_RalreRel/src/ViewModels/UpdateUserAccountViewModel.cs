using System;
using System.Net;
using System.Threading.Tasks;
using RalreRel.Helpers;
using RalreRel.Models;
using RalreRel.Services;
using Xamarin.Forms;

namespace RalreRel.ViewModels
{
    /* Code relatif à la page de mise à jour de compte utilisateur
    */
    public class UpdateUserAccountViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Attributs

        public bool IsRefreshingLocalUserInfo { get; private set; }     // Attribut permettant de savoir si les données de l'utilisateur local ont été récupéré ou non
        public OneUserInfo LocalUserInfo { get; private set; }          // Attribut stockant les informations publique de l'utilisateur local

        #endregion

        #region Bindable Attributs


        // Attribut indiquant si les données de l'utilisateur local sont disponible
        public bool HasLocalUserInfo
        {
            get { return LocalUserInfo != null; }
        }

        // Attribut indiquant si le chargement des données de l'utilisateur local a échoué
        public bool CanRetryRetrieveUserInfo
        {
            get { return !HasLocalUserInfo && !IsRefreshingLocalUserInfo; }
        }

        #endregion

        #region Constructeur

        public UpdateUserAccountViewModel()
        {
            IsRefreshingLocalUserInfo = false;
            LocalUserInfo = null;
        }

        #endregion

        #region Fonction utilitaire

        // Mise à jour en cas de changement
        protected virtual void OnPropertyChanged(string parPropertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(parPropertyName));
        }

        #endregion

        #region Fonction requête

        // Fonction d'obtention des informations sur l'utilisateur local
        public async Task<HttpStatusCode> RequestRetrieveLocalUserInfo()
        {
            // Returned unchanged when client credentials are still needed, because then no request
            // is made and the refreshing flag is never set.
            HttpStatusCode httpStatusCode = HttpStatusCode.ExpectationFailed;

            NetworkConnectionManager networkConnectionManager = DependencyService.Get<NetworkConnectionManager>();

            if (!networkConnectionManager.NeedClientCredentials())
            {
                // Set before any await, so CanRetryRetrieveUserInfo is false for the whole load
                // and the retry option stays hidden while it runs.
                SetIsRefreshingLocalUserInfo(true);

                // Actualise le statut de la connexion
                if (!networkConnectionManager.IsConnected())
                {
                    httpStatusCode = await networkConnectionManager.RequestConnect();
                }
                else
                {
                    httpStatusCode = HttpStatusCode.OK;
                }


                // Si on est connecté, test le statut utilisateur
                if (HttpStatusCodeHelper.IsSuccessStatusCode(httpStatusCode))
                {
                    // Récupération des données utilisateur
                    UserInfoDataStore userInfoDataStore = DependencyService.Get<UserInfoDataStore>();
                    (OneUserInfo tmpOneUserInfo, HttpStatusCode httpResponseCodeUserInfo) = await userInfoDataStore.GetUserInfo(networkConnectionManager.GetLocalUserId(), false);
                    // The user info status replaces the connection status, so the caller sees the
                    // result of the last request made.
                    httpStatusCode = httpResponseCodeUserInfo;

                    // Si on a des données utilisateur, on met à jour l'affichage
                    if (tmpOneUserInfo != null)
                    {
                        // Only a non-null result is stored, so a failed reload keeps the data
                        // already shown. LocalUserInfo never goes back to null once set.
                        LocalUserInfo = tmpOneUserInfo;
                        // HasLocalUserInfo and CanRetryRetrieveUserInfo are computed, so their
                        // changes must be raised by hand.
                        OnPropertyChanged("HasLocalUserInfo");
                        OnPropertyChanged("CanRetryRetrieveUserInfo");
                    }
                }

                SetIsRefreshingLocalUserInfo(false);
            }

            return httpStatusCode;
        }

        // Fonction de mise à jour des informations utilisateur
        public async Task<HttpStatusCode> RequestUpdateUserAccount(string parNickName, string parGender)
        {
            UserInfoDataStore userInfoDataStore = DependencyService.Get<UserInfoDataStore>();

            // LocalUserInfo is not changed here; it keeps the old values until
            // RequestRetrieveLocalUserInfo runs again.
            HttpStatusCode httpStatusCode = await userInfoDataStore.RequestUpdateUserInfo(parNickName, parGender);

            return httpStatusCode;
        }

        #endregion


        #region Fonction utilitaire

        // Fonction permettant de mettre à jour l'état de rafraîchissement de l'interface
        private void SetIsRefreshingLocalUserInfo(bool parIsRefreshing)
        {
            IsRefreshingLocalUserInfo = parIsRefreshing;
            // CanRetryRetrieveUserInfo depends on this flag, so both must be raised together.
            OnPropertyChanged("IsRefreshingLocalUserInfo");
            OnPropertyChanged("CanRetryRetrieveUserInfo");
        }

        #endregion
    }
}
