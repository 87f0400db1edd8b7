/*
 * Merges a local and a distant UserSettings into a new one, section by section and key by key,
 * using per-section regex patterns read from a JSON resource that map key names to merge rules.
 * CreateFromResource loads the text and builds the resolver. The constructor parses the config
 * and, when the build's debug console flag is "true", spawns an object carrying the on-screen
 * warning component. SolveConflict walks the union of section and key names, and each differing
 * value goes through FindRuleFromPatterns, falling back to defaults based on the value's type.
 * Values are then merged by GetMax, GetMin or ConvertToBool, or by picking one side, and any
 * unclean outcome raises the shared static flag that the warning component reads.
 */
using System.Text.RegularExpressions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using System.Linq;

namespace Valbezo
{

	/// <summary>
	/// Draws a warning label on every GUI pass while the shared flag is set; it is only in the
	/// scene when the resolver constructor created it.
	/// </summary>
	public class UserSettingsResolverFromConfigFileDebugManager : MonoBehaviour
	{
		/// <summary>
		/// Static so SolveConflict can raise it without holding a reference to the component;
		/// nothing here resets it, so once raised the label stays.
		/// </summary>
		public static bool hasConflicts = false;
		void OnGUI()
		{
			if(hasConflicts)
			{
				// The rectangle's top-left corner sits at the screen centre, so the text starts in
				// the middle of the screen rather than being centred on it.
				Rect labelPos = new Rect(Screen.width/2, Screen.height/2, 500, 80);
				GUI.Label(labelPos, "SAVE CONFLICT! Something is wrong. Report bug");
			}
		}
	}

    public class UserSettingsResolverFromConfigFile : IUserSettingsConflictResolver
    {
        /// <summary>
        /// Names are matched against the config's "rule" strings ignoring case; None means no
        /// pattern matched and leads to the type-based defaults.
        /// </summary>
        enum EUserSettingsResolverRules
        {
            None,
            Min,
            Max,
            And,
            Or,
            Local,
            Distant,
        }


        /// <summary>
        /// When true, a Conflicting outcome is still reported to the callback as Success, though
        /// the warning flag is raised anyway.
        /// </summary>
        private bool _forceSuccess;

        /// <summary>
        /// Section name mapped to that section's ordered list of {"pattern", "rule"} objects, kept
        /// exactly as MiniJSON produced them.
        /// </summary>
        Dictionary<string, List<object>> _config;

        private UserSettingsResolverFromConfigFile(string jsonConfig, bool forceSuccess)
        {
			_forceSuccess = forceSuccess;

            bool bDisplayDebugUi = PlatformBridge.Instance.GetBuildConfigVariable 
				("com.valbezo.game.debug.displayConsole") == "true";
			if(bDisplayDebugUi)
			{
				// The GameObject constructor adds the component itself, so the object lives in the
				// scene on its own and the local is not used again.
				new GameObject ("UserSettingsResolverFromConfigFileDebugManager", 
					new System.Type[]{ typeof(UserSettingsResolverFromConfigFileDebugManager)});
			}

            Dictionary<string, object> dict = Json.Deserialize(jsonConfig) as Dictionary<string, object>;

            _config = new Dictionary<string, List<object>>();
            foreach (KeyValuePair<string, object> item in dict)
            {
                // Each value must be a JSON array whose elements are objects holding both
                // "pattern" and "rule"; otherwise the lookups below throw and construction fails.
                _config[item.Key] = item.Value as List<object>;

                foreach (object val in _config[item.Key])
                {
                    Dictionary<string, object> dictVal = val as Dictionary<string, object>;

                    string pattern = dictVal["pattern"] as string;
                    string rule = dictVal["rule"] as string;

                    ValbezoDebug.Log("[Save] Conflict resolver. Found pattern '" + pattern + "' with rule '" + rule + "'");
                }
            }
        }


        /// <summary>
        /// Returns null, with a warning, when the resource is missing or its text is empty, so
        /// callers must cope with having no resolver.
        /// </summary>
        public static IUserSettingsConflictResolver CreateFromResource(string sResourcePath, bool forceSuccess)
        {
            TextAsset assetTextConfig = (TextAsset)Resources.Load(sResourcePath);
            if (assetTextConfig != null && !string.IsNullOrEmpty(assetTextConfig.text))
            {
                return new UserSettingsResolverFromConfigFile(assetTextConfig.text, forceSuccess);
            }
            else
            {
                ValbezoDebug.LogWarning("[DistantUserSettingsSystem] Could not find resource: " + sResourcePath);
            }

            return null;
        }



        /// <summary>
        /// Compares as double if either value is floating point, else as long if either is an
        /// integer, so the boxed result takes the wider type: long 3 against double 2.5 gives
        /// double 3.0. Anything else, or a failed conversion, logs and yields null with false.
        /// </summary>
        bool GetMax(object v1, object v2, out object max)
        {
            try
            {
                if (v1 is double || v2 is double || v1 is float || v2 is float)
                {
                    double val1 = Convert.ToDouble(v1);
                    double val2 = Convert.ToDouble(v2);
                    max = Math.Max(val1, val2);
                    return true;
                }
                else if (v1 is int || v2 is int || v1 is long || v2 is long)
                {    

                    long val1 = Convert.ToInt64(v1);
                    long val2 = Convert.ToInt64(v2);
                    max = Math.Max(val1, val2);
                    return true;
                }
            }
            catch (Exception e)
            {
                ValbezoDebug.LogError("[Save] GetMax. An exception has occurred. " + e);
            }

            // Reached after a caught exception or when neither value is a number; both values must
            // be non-null for GetType, and SolveConflict only passes non-null ones.
            ValbezoDebug.LogError("[Save] Cannot convert value to number. Types=" 
                + v1.GetType() +", "+ v2.GetType());
            max = null;
            return false;
        }



        /// <summary>
        /// Same type promotion as GetMax but with Math.Min: long 3 against double 2.5 gives double
        /// 2.5, and failures also yield null with false.
        /// </summary>
        bool GetMin(object v1, object v2, out object min)
        {
            try
            {
                if (v1 is double || v2 is double || v1 is float || v2 is float)
                {
                    double val1 = Convert.ToDouble(v1);
                    double val2 = Convert.ToDouble(v2);
                    min = Math.Min(val1, val2);
                    return true;
                }
                else if (v1 is int || v2 is int || v1 is long || v2 is long)
                {
                    long val1 = Convert.ToInt64(v1);
                    long val2 = Convert.ToInt64(v2);
                    min = Math.Min(val1, val2);
                    return true;
                }
            }
            catch (Exception e)
            {
                ValbezoDebug.LogError("[Save] GetMax. An exception has occurred. " + e);
            }

            ValbezoDebug.LogError("[Save] Cannot convert value to number. Types=" 
                + v1.GetType() +", "+ v2.GetType());
            min = null;
            return false;
        }





        /// <summary>
        /// Patterns are tried in list order and only the first match counts; Match is unanchored
        /// and case-insensitive, so a pattern matches any key that contains it. Returns None when
        /// nothing matches.
        /// </summary>
        EUserSettingsResolverRules FindRuleFromPatterns(List<object> patternsAsObject, string saveDataKey)
        {
            EUserSettingsResolverRules foundRule = EUserSettingsResolverRules.None;

            foreach (object val in patternsAsObject)
            {
                Dictionary<string, object> dictVal = val as Dictionary<string, object>;

                string pattern = dictVal["pattern"] as string;
                string rule = dictVal["rule"] as string;

                // A new Regex is built for each pattern on every conflicting key, and an invalid
                // pattern string makes this constructor throw.
                Regex patt = new Regex(pattern, RegexOptions.IgnoreCase);

                Match match = patt.Match(saveDataKey);
                if (match.Success)
                {
                    ValbezoDebug.Log("[Save] Conflict resolver. Found matching pattern '" + pattern 
                        + "' with rule '" + rule + "' for key '" + saveDataKey + "'");

                    if (Enum<EUserSettingsResolverRules>.TryParse(rule, true, out foundRule))
                    {
                        return foundRule;
                    }
                    else
                    {
                        ValbezoDebug.LogError("[Save] Conflict resolver. Unknown rule: " + rule);
                    }
                    // A matched pattern with an unknown rule still ends the search, so later
                    // patterns are never tried for this key.
                    break;
                }
            }

            return foundRule;
        }


        /// <summary>
        /// Failed conversions are logged and read as false, so the And and Or rules always produce
        /// a value.
        /// </summary>
        bool ConvertToBool(object o)
        {
            try
            {
                return Convert.ToBoolean(o);
            }
            catch(Exception ex)
            {
                ValbezoDebug.LogError("[Save] Conflict resolver. An exception occurred when "+
                    "trying to convert to expected type."+ex);
            }
            return false;
        }

#region IUserSettingsConflictResolver implementation

        /// <summary>
        /// Calls onComplete once when it is non-null: with UnknowError and the other side unchanged
        /// if either save is null, otherwise with a newly built merge. The input dictionaries are
        /// only read, but the merged entries share their value objects.
        /// </summary>
        public void SolveConflict(Action<EUserSettingsResult, UserSettings> onComplete, UserSettings localSave, UserSettings distantSave)
        {
			// Starts at Success and can only move to Conflicting, so a single unclean key marks
			// the whole merge.
			EUserSettingsResult resultStatus = EUserSettingsResult.Success;

            if (distantSave == null)
            {
                ValbezoDebug.LogError("[Save] SolveConflict. Distant save is null. Cannot solve conflict!");
                if (onComplete != null) onComplete(EUserSettingsResult.UnknowError, localSave);
                return;
            }

            if (localSave == null)
            {
                ValbezoDebug.LogError("[Save] SolveConflict. Local save is null. Cannot solve conflict!");
                if (onComplete != null) onComplete(EUserSettingsResult.UnknowError, distantSave);
                return;
            }

            // Entries are added straight into its dictionaries, bypassing SetStoredValue, so its
            // Updated flag stays false.
            UserSettings resultSave = new UserSettings();

            // Browse all 'root' keys in the two dictionaries and build a new one with the resolved values.
            IEnumerable<string> allDictKeys = localSave.Data.Keys.Union(distantSave.Data.Keys).Distinct();
            foreach (string keyDictionary in allDictKeys)
            {
                ValbezoDebug.Log("[Save] Processing dictionary: " + keyDictionary);

                Dictionary<string, object> localDict = null;
                if (localSave.Data.ContainsKey(keyDictionary)) localDict = localSave.Data[keyDictionary];

                Dictionary<string, object> distantDict = null;
                if (distantSave.Data.ContainsKey(keyDictionary)) distantDict = distantSave.Data[keyDictionary];


                // Each section keeps its own name, also one that is not an EEnvDict member.
                Dictionary<string, object> resultingDict = new Dictionary<string, object>();
                resultSave.Data[keyDictionary] = resultingDict;

                // A section present on only one side is copied whole, without consulting any
                // rules.
                if (distantDict == null)
                {
                    foreach (KeyValuePair<string, object> kv in localDict)
                    {
                        resultingDict.Add(kv.Key, kv.Value);
                    }
                }
                else if (localDict == null)
                {
                    foreach (KeyValuePair<string, object> kv in distantDict)
                    {
                        resultingDict.Add(kv.Key, kv.Value);
                    }
                }
                else
                {
                    List<object> rulesForDictionary = null;
                    if (_config.ContainsKey(keyDictionary))
                    {
                        rulesForDictionary = _config[keyDictionary];
                        ValbezoDebug.Log("[Save] Conflict resolver. Found rules for dictionary '" + keyDictionary + "'");
                    }
 
                    // Each key is visited once, so the Add calls below cannot collide within a
                    // section.
                    IEnumerable<string> allKeys = localDict.Keys.Union(distantDict.Keys).Distinct();
                    foreach (string key in allKeys)
                    {
                        object localVal = null;
                        if (localDict.ContainsKey(key)) localVal = localDict[key];

                        object distantVal = null;
                        if (distantDict.ContainsKey(key)) distantVal = distantDict[key];
                        

                        // A key missing on one side and a key stored as JSON null look the same
                        // here, so the other side's value is taken.
                        if (distantVal == null) 
                        { 
                            ValbezoDebug.Log("[Save] Key '" + key + "' is not present in distant save");
                            resultingDict.Add(key, localVal);
                        }
                        else if (localVal == null) 
                        { 
                            ValbezoDebug.Log("[Save] Key '" + key + "' is not present in local save");
                            resultingDict.Add(key, distantVal);
                        }
                        else if (localVal.Equals(distantVal))
                        {
                            // Reached only when Equals holds, and boxed values also compare their
                            // types, so long 1 and double 1.0 go on to conflict resolution.
                            resultingDict.Add(key, localVal);
                        }
                        else
                        {
                            // Conflict!

                            object resolvedValue = null;
                            EUserSettingsResolverRules resolverRule = EUserSettingsResolverRules.None;

                            if (rulesForDictionary != null)
                            {
                                resolverRule = FindRuleFromPatterns(rulesForDictionary, key);
                            }

                            // The defaults depend only on the local value's type. Strings and
                            // unknown types keep the local value and mark the merge Conflicting,
                            // bools use Or, and numbers use Max, so local 4 against distant 7
                            // gives 7.
                            if (resolverRule == EUserSettingsResolverRules.None)
                            {
                                if (localVal is string)
                                {
                                    ValbezoDebug.LogError("[Save] Conflict resolver. Could not resolve conflict for: " + key + ". Type is string. Do not know what to do... Keeping local.");
                                    resolverRule = EUserSettingsResolverRules.Local;
									resultStatus = EUserSettingsResult.Conflicting;
                                }
                                else if (localVal is bool)
                                {
                                    ValbezoDebug.LogWarning("[Save] Conflict resolver. Could not resolve conflict for: " + key + ". Trying defaults for bool (or).");

                                    resolverRule = EUserSettingsResolverRules.Or;
                                }
                                else if (localVal is double || localVal is long || localVal is float || localVal is int)
                                {
                                    ValbezoDebug.LogWarning("[Save] Conflict resolver. Could not resolve conflict for: " + key + ". Trying defaults for number (max).");

                                    resolverRule = EUserSettingsResolverRules.Max;
                                }
                                else
                                {
                                    ValbezoDebug.LogError("[Save] Conflict resolver. Could not resolve conflict for: " + key + ". Type is unknown. Do not know what to do... Keeping local.");
                                    resolverRule = EUserSettingsResolverRules.Local;
									resultStatus = EUserSettingsResult.Conflicting;
                                }
                            }
                            else
                            {
                                ValbezoDebug.Log("[Save] Resolved conflict for '" + key + "' with rule " + resolverRule);
                            }


                            // Try to resolve the conflict given the rule.
                            if (resolverRule == EUserSettingsResolverRules.And)
                            {
                                // A value that cannot be converted, such as the string "yes",
                                // counts as false, so under And it forces false.
                                bool local = ConvertToBool(localVal);
                                bool distant = ConvertToBool(distantVal);
                                resolvedValue = local && distant;
                            }
                            else if (resolverRule == EUserSettingsResolverRules.Or)
                            {
                                bool local = ConvertToBool(localVal);
                                bool distant = ConvertToBool(distantVal);
                                resolvedValue = local || distant;
                            }
                            else if (resolverRule == EUserSettingsResolverRules.Max)
                            {
                                // The returned bool is ignored; a failure shows up as a null
                                // resolvedValue, which is handled below.
                                GetMax(localVal, distantVal, out resolvedValue);
                            }
                            else if (resolverRule == EUserSettingsResolverRules.Min)
                            {
                                GetMin(localVal, distantVal, out resolvedValue);
                            }
                            else if (resolverRule == EUserSettingsResolverRules.Local)
                            {
                                resolvedValue = localVal;
                            }
                            else if (resolverRule == EUserSettingsResolverRules.Distant)
                            {
                                resolvedValue = distantVal;
                            }
                            else
                            {
                                ValbezoDebug.LogError("[Save] Conflict resolver. Unknown rule: " + resolverRule);
                            }

                            // Only Max and Min can leave this null, when a value is not numeric;
                            // the local value is then kept and the merge is marked Conflicting.
                            if (resolvedValue == null)
                            {
                                ValbezoDebug.LogError("[Save] Conflict resolver. Something went wrong with key: "+key+". Defaulting to local. Data loss possible.");
                                resolvedValue = localVal;
                                resultStatus = EUserSettingsResult.Conflicting;
                            }

                            // Always true here, because localVal is non-null in this branch, so
                            // every key ends up in the result.
                            if (resolvedValue != null)
                            {
                                resultingDict.Add(key, resolvedValue);
                            }

                        }    
                    }
                }
            }

			// The static flag is raised even when _forceSuccess hides the Conflicting status from
			// the caller.
			if(resultStatus != EUserSettingsResult.Success)
			{
				UserSettingsResolverFromConfigFileDebugManager.hasConflicts = true;
				if(_forceSuccess)
				{
					resultStatus = EUserSettingsResult.Success;
				}
			}

			// Callback
            if (onComplete != null) onComplete(resultStatus, resultSave);
        }

#endregion
    }
}
