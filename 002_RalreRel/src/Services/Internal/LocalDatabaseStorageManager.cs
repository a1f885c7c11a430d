using System;
using System.Linq;
using Xamarin.Forms;
using Android.Content;
using System.IO;
using Newtonsoft.Json;
using Mapsui.Geometries;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.Internal.LocalDatabaseStorageManager))]
namespace RalreRel.Services.Internal
{
    /// <summary>
    /// Owns the single LiteDB file that all collections share.
    /// </summary>
    public class LocalDatabaseStorageManager
    {
        private const string LocalDatabaseFileName = "LocalStorage.db";

        private LiteDB.LiteDatabase Database;

        public LocalDatabaseStorageManager() : base()
        {
            var localPath = GetDatabaseFilePath();

            // LiteDB connection string holding only the file name; LiteDB creates the file on
            // first open. Empty strings are kept: the default mapper stores them as null, which
            // the readers of an empty location or comment do not expect.
            Database = new LiteDB.LiteDatabase(string.Format("Filename={0}", localPath), new LiteDB.BsonMapper { EmptyStringToNull = false });
        }

        private string GetDatabaseFilePath()
        {
            // We could use var localFolder = Android.App.Application. Context.GetExternalFilesDir(null).AbsolutePath;
            // Instead we use Personal in order to ensure it will not be copied from device memory to SD card

            var localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var dbFilePath = Path.Combine(localFolder, LocalDatabaseFileName);

            return dbFilePath;
        }

        public bool CollectionExists(string parName)
        {
            // Lets callers create indexes only when a collection is first made.
            // LiteDB 5 lists the names from a dictionary that a collection being created on
            // another thread may change meanwhile: the list is then read again.
            while (true)
            {
                try
                {
                    return Database.CollectionExists(parName);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public LiteDB.ILiteCollection<T> GetCollection<T>(string parName)
        {
            // LiteDB creates the collection on first use if it does not exist yet.
            return Database.GetCollection<T>(parName);
        }

        public void DropCollection(string parName)
        {
            Database.DropCollection(parName);
        }
    }
}
