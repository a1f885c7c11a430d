// Stand-in for Xamarin.Essentials.SecureStorage: key/values kept in a JSON file in the app's data folder (SpecialFolder.Personal).
using System;
using System.IO;
using System.Threading.Tasks;
using Stubs.Host;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        /// <summary>
        /// Values are stored unencrypted here, unlike Xamarin.Essentials, which encrypts them with
        /// the Android keystore.
        /// </summary>
        private const string FileName = "SecureStorage.json";
        private static readonly object Lock = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), FileName);

        public static Task<string> GetAsync(string key)
        {
            lock (Lock)
                return Task.FromResult(KeyValueFile.Load(FilePath).TryGetValue(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (Lock)
            {
                var values = KeyValueFile.Load(FilePath);
                values[key] = value;
                KeyValueFile.Save(FilePath, values);
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (Lock)
                File.Delete(FilePath);
        }
    }
}
