/*
 * Reads build settings from text assets under Resources into string dictionaries: one parser
 * handles key=value properties text and the other handles a Settings element holding Entry
 * elements. Both log an error and return an empty dictionary when the asset cannot be loaded.
 * Neither caches, so every call reloads and reparses the asset.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Linq;
using Valbezo.Utils;

namespace Valbezo
{
    public class BuildConfigParsers
    {

        /// <summary>
        /// Parse the specified Resources file as a .properties
        /// </summary>
        public static Dictionary<string, string> ParseProperties(string sResourceName)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();

            TextAsset resourceFileStream = Resources.Load(sResourceName) as TextAsset;
            if (resourceFileStream == null)
            {
                Debug.LogError("Could not find properties resource file '" + sResourceName + "'. Aborting now.");
                return pairs;
            }

            string allText = resourceFileStream.text;
            // Strip out all #-prefixed comment lines   
            string commentRegex = @"#(.*?)\r?\n";
            // Removes everything from any # up to and including the following line break; a # on a
            // final line with no line break is left in place.
            string textWithoutComments = Regex.Replace(allText, commentRegex, string.Empty, RegexOptions.Multiline);

            // Spaces around = are dropped, so "speed = 'a;b'" gives the key "speed" and the value
            // a;b. Unquoted values end at ; or a line break, so "x=1;y=2" yields two pairs; a key
            // with an empty value is left out, and a repeated key keeps its last value.
            foreach (Match m in Regex.Matches(textWithoutComments, @"\s*(?<key>[^;=\s][^;=\r\n]*?)[ \t]*=[ \t]*((?<value>[^'\r\n][^;\r\n]*)|'(?<value>[^']*)')"))
            {
                pairs[m.Groups["key"].Value] = m.Groups["value"].Value;
            }

            return pairs;
        }

        /// <summary>
        /// Load the Resources file as Xml
        /// 
        /// <Settings>
        ///     <Entry name="sName" value="sValue"/>
        /// </Settings>
        /// 
        /// </summary>
        public static Dictionary<string, string> ParseXml(string sXmlResourceName)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            TextAsset resourceFileStream = Resources.Load(sXmlResourceName) as TextAsset;
            if (resourceFileStream == null)
            {
                ValbezoDebug.LogError("Could not find xml resource file '" + sXmlResourceName + "'. Aborting now.");
                return dic;
            }
            XMLParser xmlParser = new XMLParser(resourceFileStream.text);

            // A null result means no Settings root was obtained; an empty dictionary is returned
            // after logging.
            XMLElement container = xmlParser.Parse();
            if(container == null)
            {
                ValbezoDebug.LogError("Unable to find the \"Settings\" tag in the buildConfigSettings xml file!");
                return dic;
            }

            foreach (IXMLNode element in container.Children)
            {
                // Text, comment and any element whose value is not Entry are skipped with a
                // warning.
                if (element.type != XMLNodeType.Element || !element.value.Equals("Entry"))
                {
                    ValbezoDebug.LogWarning("[BuildConfig] Unexpected NodeType for Entry: " + element);
                    continue;
                }

                string name = null;
                string value = null;

                // If an attribute is repeated, its last occurrence wins.
                foreach (XMLAttribute attr in element.Attributes)
                {
                    if (attr.name.Equals("name"))
                        name = attr.value;
                    else if (attr.name.Equals("value"))
                        value = attr.value;
                }
                if (name == null || value == null)
                {
                    ValbezoDebug.LogWarning("[BuildConfig] Invalid entry. Could not find 'name' or 'value' attributes for entry: " + element.value);
                }
                else if(!dic.ContainsKey(name))
                {
                    dic.Add(name, value);
                }
                else
                {
                    ValbezoDebug.LogWarning("There is already a settings entry with the name \""+name+"\" and value \""+dic[name]+"\". Replacing the value by \""+value+"\".");
                    dic[name] = value;
                }

            }

            return dic;
        }
    }
}
