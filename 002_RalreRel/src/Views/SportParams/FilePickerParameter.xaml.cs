using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.ViewModels.SportParams;
using Geo.Gps;
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilePickerParameter : StackLayout, IViewSportParameter
    {
        #region Constants
        /// <summary>
        /// Size limit in bytes, 500 * 1024 = 512000, compared against FileInfo.Length.
        /// </summary>
        private const int MaxFileSizeAllowed = 512000;
        #endregion

        #region Attributes
        private FilePickerViewModel ViewModel;
        private string SelectedFileName;
        private List<string> AllowedFileExtensions;
        #endregion

        #region Enquirer
        public int SessionSectionId { get; private set; }
        public string SportParameterName { get; private set; }
        #endregion

        #region Constructor
        public FilePickerParameter(int parSessionSectionId, string parSportParameterName,
                                   string parEntryPlaceholder, List<string> parAllowedFileExtensions)
        {
            InitializeComponent();
            this.SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;
            BindingContext = ViewModel = new FilePickerViewModel();
            EntryFileSelected.Placeholder = parEntryPlaceholder;

            EntryFileSelected.TextChanged += EntryFileSelected_TextChanged;
            // Starts empty so IsViewValueValid never reads a null and an untouched field counts as
            // valid.
            SelectedFileName = string.Empty;

            AllowedFileExtensions = parAllowedFileExtensions;
        }
        #endregion

        #region Events handlers
        /// <summary>
        /// Called when the content of Entry is changed ; the content of Entry corresponds to the file name
        /// and should be the qualified absolute file name of a file on the device
        /// </summary>
        private void EntryFileSelected_TextChanged(object parSender, TextChangedEventArgs parArgs)
        {
            // Typed text replaces any path chosen earlier by browsing, so it must itself be an
            // absolute path for validation to pass.
            SelectedFileName = parArgs.NewTextValue;
        }
        /// <summary>
        /// Called when the Button is clicked
        /// </summary>
        private async void ButtonBrowse_Clicked(object parSender, EventArgs parArgs)
        {
            string fileName = await ViewModel.SelectFileOnDevice();

            if (fileName != null && fileName.Length > 0)
            {
                SelectedFileName = fileName;
                // Detach the handler while writing the display name, so SelectedFileName keeps the
                // full path returned by the picker instead of being overwritten with the bare file
                // name.
                EntryFileSelected.TextChanged -= EntryFileSelected_TextChanged;
                // The Entry shows only the file name; validation and GetViewValue use the full
                // path held in SelectedFileName.
                EntryFileSelected.Text = Path.GetFileName(SelectedFileName);
                EntryFileSelected.TextChanged += EntryFileSelected_TextChanged;
            }
        }
        #endregion

        #region Services
        /// <summary>
        /// Checks if the file name entered or selected is valid
        /// </summary>
        public bool IsViewValueValid()
        {
            // An empty value counts as valid because the setting may be optional; GetViewValue
            // then returns an empty string.
            if (SelectedFileName.Length == 0)
            {
                // If the selected file name is empty, then the file selection could simply be optional
                return true;
            }
            else
            {
                string fileExtension = Path.GetExtension(SelectedFileName);
                // The comparison is case-sensitive and includes the leading dot, so the list
                // entries must match Path.GetExtension output such as ".gpx".
                if (AllowedFileExtensions.Contains(fileExtension))
                {
                    try
                    {
                        // Checks that the URI is well-formed
                        Uri fileUriSaved;
                        // A relative path such as "track.gpx" makes this constructor throw; the
                        // catch below then turns it into an invalid result.
                        fileUriSaved = new Uri(SelectedFileName);

                        // If the file that is checked is a file on the device, then check that the file exists
                        if (fileUriSaved.IsFile)
                        {
                            if (!File.Exists(SelectedFileName))
                            {
                                return false;
                            }
                        }

                        // Otherwise, as it is supposed to be a file on the device, the file shall be absolute
                        if (!fileUriSaved.IsAbsoluteUri)
                        {
                            return false;
                        }

                        // Checks that the file does not exceed a maximum file size
                        FileInfo fileInfo = new FileInfo(SelectedFileName);
                        // The limit is exclusive: a file of exactly 512000 bytes is rejected,
                        // while 511999 bytes passes.
                        if (fileInfo.Length >= MaxFileSizeAllowed)
                        {
                            return false;
                        }

                        // Checks that the content of the file fits with the extension of the file
                        // For example, GPX files shall contain keywords in the expected content
                        if (!CheckFileValidityWithExtension(fileUriSaved, fileExtension))
                        {
                            return false;
                        }
                        
                        return true;
                    }
                    catch
                    {
                        // If the file name entered is actually not a well-formed URI, then ignore
                    }
                }
            }
            // Reached when the extension is not allowed or any check above threw.
            return false;
        }

        /// <summary>
        /// Checks if the file which has been selected is well-formed, according to the extension
        /// </summary>
        private bool CheckFileValidityWithExtension(Uri parFileName, string parExtension)
        {
            // Only GPX content is parsed; every other allowed extension passes on existence and
            // size alone.
            switch (parExtension)
            {
                case ".gpx":
                    GpsData gpsDataLoaded = null;
                    HttpStatusCode responseCode = HttpStatusCode.NotFound;
                    (responseCode, gpsDataLoaded) = MapLoaderManager.ParseGpxDataFromFile(parFileName);
                    // Both a non-success status and a null result reject the file, since either
                    // alone can signal a failed load.
                    if (!HttpStatusCodeHelper.IsSuccessStatusCode(responseCode) || gpsDataLoaded == null)
                    {
                        // Checks that the file has been correctly opened then parsed into GpsData
                        return false;
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Get the file path/name which has been selected or entered
        /// </summary>
        public string GetViewValue()
        {
            return SelectedFileName;
        }
        #endregion
    }
}
