/*
 * Lets the user pick a file from the device after asking for storage permission through the
 * permission service.
 */
using CallaDex;
using RalreRel.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using FilePickerInterface = RalreRel.Services.FilePicker.IFilePicker;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace RalreRel.ViewModels.SportParams {
    public class FilePickerViewModel {

        public FilePickerViewModel() {
        }

        public async Task <string> SelectFileOnDevice() {

            bool is_allowed = await DependencyService.Get<PermissionManager>().RequestPermission_ReturnIsAllowed(Permission.Storage);
            // When permission is refused, a long toast reports the storage error and null is
            // returned without opening the picker.
            if( !is_allowed ) {
                IToastManager toast_manager = DependencyService.Get<IToastManager>();
                toast_manager.LongAlert( Localisation.ErrorCannotAccessStorage );
                return null;
            }

            FilePickerInterface file_picker_interface = DependencyService.Get<FilePickerInterface>();
            // The path is returned as the platform file picker service gives it.
            string file_path = await file_picker_interface.PickFile();
            return file_path;
        }
    }
}
