using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.LocalStorageManager))]
namespace RalreRel.Services
{
    /// <summary>
    /// Small text files in the app's private folder, the folder LocalDatabaseStorageManager uses.
    /// </summary>
    public class LocalStorageManager
    {
        private static string GetFilePath(string parFileName)
        {
            var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(localFolder, parFileName);
        }

        public void SaveText(string parFileName, string parText)
        {
            File.WriteAllText(GetFilePath(parFileName), parText);
        }

        /// <summary>
        /// Gives "" for a missing file.
        /// </summary>
        public string LoadText(string parFileName)
        {
            var filePath = GetFilePath(parFileName);
            return File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
        }

        public void DeleteFileIFP(string parFileName)
        {
            File.Delete(GetFilePath(parFileName));
        }
    }
}
