/*
 * Loads an XML text resource of name/value entries into a dictionary and answers lookups from it.
 * Parse must run before lookups return anything. Calling it again adds to the same dictionary,
 * with later entries replacing earlier ones of the same name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Valbezo.Utils
{
    public class SimpleBuildConfigXmlParser
    {
        private Dictionary<string, string> _settingsDict = new Dictionary<string, string>();

        public string GetBuildConfigVariable(string variableName)
        {
            // Unknown names give null; stored values are never null, because Parse skips entries
            // without a value.
            return _settingsDict.ContainsKey(variableName) ? _settingsDict[variableName] : null;
        }

        public bool ContainsBuildConfigVariable(string variableName)
        {
            return _settingsDict.ContainsKey(variableName);
        }

        public void Parse(string sXmlResourceName)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // The name is a Resources path loaded as a TextAsset; a missing resource logs an error
            // and leaves the dictionary untouched.
            TextAsset xmlSettings = (TextAsset)Resources.Load(sXmlResourceName);

            if (xmlSettings == null)
            {
                ValbezoDebug.LogError("Could not find xml resource file '" + sXmlResourceName + "'. Aborting now.");
                return;
            }

            XMLParser parser = new XMLParser(xmlSettings.text);
            XMLElement root = parser.Parse();
            if (root == null)
            {
                // We got an invalid XML file
                ValbezoDebug.LogError("Unable to find the \"Settings\" tag in the buildConfigSettings xml file!");
                return;
            }
            
            // Only direct element children named Entry count; any other child is logged and
            // skipped.
            foreach (IXMLNode child in root.Children)
            {
                if (child.type != XMLNodeType.Element || !child.value.Equals("Entry"))
                {
                    ValbezoDebug.LogWarning("[BuildConfig] Unexpected NodeType for Entry: " + child);
                    continue;
                }
                
                string name = null;
                string value = null;

                // If an attribute repeats, its last occurrence wins; other attribute names are
                // ignored.
                foreach (XMLAttribute att in child.Attributes)
                {
                    if (att.name.Equals("name"))
                    {
                        name = att.value;
                    }
                    else if (att.name.Equals("value"))
                    {
                        value = att.value;
                    }
                }

                if (name == null || value == null)
                {
                    ValbezoDebug.LogWarning("[BuildConfig] Invalid entry. Could not find 'name' or 'value' attributes for entry: " + child.value);
                }
                else
                {
                    // A duplicate name is not an error: entries a=1 then a=2 leave a=2 after a
                    // warning.
                    if (!_settingsDict.ContainsKey(name))
                    {
                        _settingsDict.Add(name, value);
                    }
                    else
                    {
                        ValbezoDebug.LogWarning("There is already a settings entry with the name \"" + name + "\" and value \"" + _settingsDict[name] + "\". Replacing the value by \"" + value + "\".");
                        _settingsDict[name] = value;
                    }
                }
            }

            // The logged time covers loading and parsing together.
            ValbezoDebug.Log("[BuildConfig] load time xml " + stopwatch.ElapsedMilliseconds + " ms");
        }
    }
}
