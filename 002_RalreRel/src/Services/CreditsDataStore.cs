/*
 * Loads the credits list once, from a bundled JSON file, when the DependencyService instance is
 * built. Category names are then replaced by their localised strings. Any missing file or read or
 * parse failure is logged only, so CreditCategoryList can stay null.
 */
using CallaDex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.CreditsDataStore))]
namespace RalreRel.Services
{
    public class CreditsDataStore
    {
        private const string CreditsFileName = "Credits.json";

        public List<CreditCategory> CreditCategoryList { get; private set;  }

        public CreditsDataStore()
        {
            LoadCredits();
        }

        private void LoadCredits()
        {
            // A null stream skips everything, so CreditCategoryList stays null.
            var stream = CommonDataAccesser.OpenFile(CreditsFileName);

            if (stream != null)
            {
                using (var streamReader = new StreamReader(stream))
                {
                    string allLines = string.Empty;
                    try
                    {
                        // If the read throws, allLines stays empty and the parsing below is
                        // skipped.
                        allLines = streamReader.ReadToEnd();
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine("Exception thrown while reading credit file for CreditsDataStore, exception message is : {0}", e.Message);
                    }
                    if (allLines.Length > 0)
                    {
                        try
                        {
                            this.CreditCategoryList = JsonConvert.DeserializeObject<List<CreditCategory>>(allLines);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Exception thrown while deserializing jsonRead for SportDataStore, json was : {0}, exceptions is {1}", allLines, e.Message);
                        }
                    }
                }
                // The ?? fallback avoids a null loop when deserialization failed or the JSON was
                // "null".
                foreach (var creditCat in CreditCategoryList ?? new List<CreditCategory>())
                {
                    // Empty names are skipped and keep an empty name_translated; the rest use name
                    // as the resource key.
                    if (creditCat.name.Length > 0)
                    {
                        creditCat.name_translated = Localisation.ResourceManager.GetString(creditCat.name);
                    }
                }

            }
        }
    }
}
