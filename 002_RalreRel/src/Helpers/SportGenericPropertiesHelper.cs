/*
 * Turns string-keyed sport property maps into ISportParameter objects by reflection and uses them
 * for display text and competition filters. Each key must match a class name in
 * RalreRel.Models.SportParams: CreateSportParameterFromType builds a default instance, then
 * SetSessionParameterFromExportedData loads the stored string. FormatSportInfos feeds each
 * instance's interface text into a localised format chosen by a sport formatter.
 * CreateSportParamFilterForSport pairs fresh instances with their competition filters and preloads
 * values remembered in preferences.
 */
using System;
using System.Collections.Generic;
using CallaDex;
using RalreRel.Models;
using RalreRel.Models.SportParams;
using RalreRel.Services;
using Xamarin.Forms;
using static RalreRel.Models.OneSportConfiguration;

namespace RalreRel.Helpers
{
    public class SportGenericPropertiesHelper
    {
        private static ISportParameter CreateSportParameterFromType(string parType)
        {
            ISportParameter ret = null;
            // The namespace prefix is fixed, so only classes in RalreRel.Models.SportParams can be
            // built; with throwOnError false an unknown name gives null rather than an exception.
            Type type = Type.GetType($"RalreRel.Models.SportParams.{parType}",false);
            if (type != null)
            {
                // Needs a parameterless constructor, as Score and Speed have, starting at zero; a
                // type that is not an ISportParameter yields null through the as cast.
                ret = Activator.CreateInstance(type) as ISportParameter;
                if(ret == null)
                {
                    Console.WriteLine("CreateSportParameterFromType error : failed to instanciate instance of type {0}", parType);
                }
            }
            else
            {
                Console.WriteLine("CreateSportParameterFromType error : failed to find type {0}",parType);
            }
            return ret;
        }

        /// <summary>
        /// Builds one parameter per entry, the key naming the class and the value being its
        /// exported string; ignored keys and keys with no matching class produce nothing, so the
        /// output can be shorter than the input. A null ignore set ignores nothing.
        /// </summary>
        public static void GenerateParamsFromProperties(
            Dictionary<string,string> parParameterNameAndValueList,
            HashSet<string> parPropertiesToIgnore,
            out List<ISportParameter> outParams)
        {
            outParams = new List<ISportParameter>();
            foreach(var v in parParameterNameAndValueList)
            {
                if(parPropertiesToIgnore == null || !parPropertiesToIgnore.Contains(v.Key))
                {
                    ISportParameter parameter = CreateSportParameterFromType(v.Key);
                    if (parameter != null)
                    {
                        // The value must be in the parameter's export format, for example an
                        // invariant-culture integer for Score or "12.5" for Speed.
                        parameter.SetSessionParameterFromExportedData(v.Value);
                        outParams.Add(parameter);
                    }
                }
            }
        }

        public static void GenerateParamsFromProperties(
            Dictionary<string, string> parParameterNameAndValueList,
            out List<ISportParameter> outParams)
        {
            GenerateParamsFromProperties(parParameterNameAndValueList, null,out outParams);
        }

        /// <summary>
        /// Only the type is copied: the new instance carries its default value, not parParameter's
        /// value, and null input or an unresolvable name returns null.
        /// </summary>
        public static ISportParameter CreateDefaultCopyOfParameter(ISportParameter parParameter)
        {
            if (parParameter == null)
            {
                return null;
            }
            ISportParameter ret = CreateSportParameterFromType(parParameter.GetParameterName());
            return ret;
        }

        /// <summary>
        /// Creates default-valued parameters by name; a null list gives an empty output and unknown
        /// names are skipped.
        /// </summary>
        public static void GenerateDefaultParamsFromProperties(
            List<string> parParamsToGet,
            out List<ISportParameter> outParams)
        {
            outParams = new List<ISportParameter>();
            if(parParamsToGet!=null)
            {
                foreach (var v in parParamsToGet)
                {
                    ISportParameter parameter = CreateSportParameterFromType(v);
                    if (parameter != null)
                    {
                        outParams.Add(parameter);
                    }
                }
            }
        }

        public static string FormatSportInfos(OneSportConfiguration parSport,string parFormatterName,Dictionary<string,string> parProperties)
        {
            // Each missing piece (formatter, token, translation, property or class) returns an
            // empty string after a console message, never a partial text.
            bool foundSportFormatter = parSport.sport_formatters.TryGetValue(parFormatterName, out OneSportConfigurationFormatter formatter);
            if (!foundSportFormatter)
            {
                return String.Empty;
            }
            string token = formatter.token_format; // "SessionResume_Ride" (and not format_{SessionResume_Ride} or title_{SessionResume_Ride}
            if(token == String.Empty)
            {
                Console.WriteLine("FormatSportInfos error : token is empty for formatter {0} of sport {1}", parFormatterName, parSport.name);
                return String.Empty;
            }

            // retreive format of text from locales, ex: "{0} km - {1} m D+ - {2}"
            string tokenTranslated = Localisation.ResourceManager.GetString(token);
            if (String.IsNullOrEmpty(tokenTranslated))
            {
                Console.WriteLine("FormatSportInfos error : failed to find translation for token {0} of sport {1}, formatter was {2}", token, parSport.name, parFormatterName);
                return String.Empty;
            }

            // retreive needed params for formattiing
            List<string> values = new List<string>();
            // Values are collected in format_parameters order, which is the {n} order of the
            // translated format; for example, format_parameters [Score] with property Score = "12"
            // puts "12" into {0}. The translation must not use a placeholder index beyond that
            // count, or String.Format throws.
            foreach (string v in formatter.format_parameters)
            {
                // v is property such as distance for example
                // get value of param from properties
                bool foundProp=parProperties.TryGetValue(v, out string valueAsString);
                if(!foundProp)
                {
                    Console.WriteLine("FormatSportInfos error : failed to find param {0} in properties of sport {1}, formatter was {2}", v, parSport.name, parFormatterName);
                    return String.Empty;
                }

                // create sport param instance
                ISportParameter sportParam = CreateSportParameterFromType(v);
                if(sportParam == null)
                {
                    Console.WriteLine("FormatSportInfos error : failed to find instanciate {0} in properties of sport {1}, formatter was {2}", v, parSport.name, parFormatterName);
                    return String.Empty;
                }

                // set value from exported data
                sportParam.SetSessionParameterFromExportedData(valueAsString);

                // get formatted value
                values.Add(sportParam.GetParameterFormatedForInterface());
            }

            // create string
            string ret = String.Format(tokenTranslated, values.ToArray());
            return ret;
        }

        public static void CreateSportParamFilterForSport(
            OneSportConfiguration parSport,
            HashSet<string> parSportParametersToIgnore,
            bool parFillOnlyWithFiltersAlreadyRemembrered,
            List<(ISportParameter,SportParameterFilter)> parListToFill)
        {
            GenerateDefaultParamsFromProperties(parSport.compet_default_filter_params,out List<ISportParameter> defaultParameters);
            foreach(ISportParameter sportParam in defaultParameters)
            {
                // HashSet.Add returns false for names already present, so names the caller asked
                // to ignore, or names listed twice in compet_default_filter_params, are skipped.
                // Names handled here are also added to the caller's set, so a later call with the
                // same set skips them.
                if (parSportParametersToIgnore.Add(sportParam.GetParameterName()))
                {
                    List<SportParameterFilter> filtersDistance = sportParam.GetFiltersForCompetitionSearch();
                    // The base ISportParameter returns null, meaning the parameter offers no
                    // competition filter.
                    if (filtersDistance != null)
                    {
                        foreach (SportParameterFilter sportParameterFilter in filtersDistance)
                        {
                            // Each filter gets its own fresh default instance, so a value
                            // remembered for one filter does not leak into another filter of the
                            // same parameter.
                            ISportParameter sportParamForSearch = CreateDefaultCopyOfParameter(sportParam);
                            string preferenceFilterName = CompetitionFilterConstants.GetPreferenceFilterName(sportParamForSearch.GetParameterName(), sportParameterFilter.FilterNameForServer);
                            PreferencesManager prefManager = DependencyService.Get<PreferencesManager>();
                            // The preference key combines the parameter name and the filter's
                            // server name; an empty result means nothing was remembered.
                            string filterMinValueInPreferences = prefManager.GetPreference<string>(preferenceFilterName, String.Empty);
                            // With parFillOnlyWithFiltersAlreadyRemembrered true, only remembered
                            // filters are added; with false, every filter is added, loaded with
                            // the stored value when there is one and left at its default
                            // otherwise.
                            if (!parFillOnlyWithFiltersAlreadyRemembrered || filterMinValueInPreferences != String.Empty )
                            {
                                if(filterMinValueInPreferences != String.Empty)
                                {
                                    sportParamForSearch.SetSessionParameterFromExportedData(filterMinValueInPreferences);
                                }

                                parListToFill.Add((sportParamForSearch, sportParameterFilter));
                            }
                        }
                    }
                }
            }
        }
    }
}
