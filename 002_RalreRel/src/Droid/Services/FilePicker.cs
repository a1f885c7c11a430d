using System;
using System.Threading.Tasks;
using Android.Content;
using Plugin.CurrentActivity;
using RalreRel.Services.FilePicker;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Droid.Services.FilePicker))]
namespace RalreRel.Droid.Services
{
    /// <summary>
    /// Lets the user choose a file with the system's document picker; MainActivity hands the
    /// answer back through OnFilePicked.
    /// </summary>
    class FilePicker : IFilePicker
    {
        public const int PickFileRequestCode = 1001;

        static TaskCompletionSource<string> PickFileResult;

        /// <summary>
        /// Gives the path of the chosen file, or null when the user cancels.
        /// </summary>
        public Task<string> PickFile()
        {
            PickFileResult = new TaskCompletionSource<string>();

            Intent intent = new Intent(Intent.ActionOpenDocument);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType("*/*");
            CrossCurrentActivity.Current.Activity.StartActivityForResult(intent, PickFileRequestCode);

            return PickFileResult.Task;
        }

        public static void OnFilePicked(Android.Net.Uri parUri)
        {
            PickFileResult?.TrySetResult(parUri?.Path);
        }

        public Task<bool> SaveFile(FileData fileToSave) => throw new NotSupportedException();

        public void OpenFile(string fileToOpen) => throw new NotSupportedException();

        public void OpenFile(FileData fileToOpen) => throw new NotSupportedException();
    }
}
