/*
 * Reads settings kept in an older binary format and returns them as JSON-backed UserSettings,
 * while Save and CleanSave refuse with FeatureUnavailable. The constructor flag picks the source:
 * numbered PlayerPrefs chunks or one file. Chunks are base64-decoded and joined into one byte
 * array, which BinaryFormatter turns into a SaveData object through VersionDeserializationBinder;
 * MiniJSON then re-serializes its Data. Any failure, a missing save included, yields an empty
 * UserSettings and FileNotExist.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;
using System.Collections.Generic;
using System;
using System.IO;

namespace Valbezo
{
    public class UserSettingsSerializerLegacy : IUserSettingsSerializer
    {
        /// <summary>
        /// True reads PlayerPrefs chunks; false reads the file at currentFilePath, a relative path
        /// resolved against the current directory.
        /// </summary>
        bool _usePlayerPref = true;

        public UserSettingsSerializerLegacy(bool usePlayerPref)
        {
            _usePlayerPref = usePlayerPref;
        }

        //
        // Save File Infos
        //
        static string currentFilePath = "SaveData.mdo";

        /// <summary>
        /// Index 0 has no suffix and later indices are appended: 0 gives "MainSave", 1 gives
        /// "MainSave1", 12 gives "MainSave12".
        /// </summary>
        private static string GetSavePlayerPrefName(int iPlayerPrefKey)
        {
            string beginSaveFileName = "MainSave";
            if( iPlayerPrefKey > 0) beginSaveFileName += iPlayerPrefKey;
            return beginSaveFileName;
        }

        //
        // Legacy is read only
        //
        public EUserSettingsResult Save(UserSettings saveData)
        {
            return EUserSettingsResult.FeatureUnavailable;
        }

        public EUserSettingsResult Load(out UserSettings saveData)
        {
            bool loadSuccess = true;
            String jsonRead = null;
            try 
            {
                Valbezo.Game.SaveData loadedDataBase;
                Stream loadStream = null;

                if(_usePlayerPref)
                {
                    // Fetch raw data from player pref
                    List<byte[]> arrayOfByte = new List<byte[]>();
                    int iCounterPlayerPref = 0;
                    // Keys are read in order and the loop stops at the first one that is missing
                    // or holds an empty string, so a gap ends the data even if later keys exist.
                    while(true)
                    {
                        string savePlayerPrefName = GetSavePlayerPrefName(iCounterPlayerPref);
                        string currentValue = null;
                        if(PlayerPrefs.HasKey(savePlayerPrefName) )
                        {
                            currentValue = PlayerPrefs.GetString(savePlayerPrefName);
                        }
                        
                        if(string.IsNullOrEmpty(currentValue))
                        {
                            break;
                        }

                        // Invalid base64 throws here, and the catch below turns that into
                        // FileNotExist like any other failure.
                        byte[] bytesReadFromPlayerPref = System.Convert.FromBase64String(currentValue);

                        arrayOfByte.Add(bytesReadFromPlayerPref);

                        ++iCounterPlayerPref;
                    }

                    if(arrayOfByte.Count== 0)
                    {
                        ValbezoDebug.LogWarning("[Save] No save data was found.");
                        saveData = new UserSettings();
                        return EUserSettingsResult.FileNotExist;

                    }

                    // Concat data
                    int iTotalLength = 0;
                    // Two passes: the first sums the chunk lengths to size the buffer, the second
                    // copies each chunk at the running offset; chunks of 3 and 5 bytes give an
                    // 8-byte array with the second chunk starting at index 3.
                    foreach(byte[] currentByteArray in arrayOfByte)
                    {
                        iTotalLength += currentByteArray.Length;
                    }

                    byte[] newByteArray = new byte[iTotalLength];
                    int iCurrentDstIndex = 0;
                    foreach(byte[] currentByteArray in arrayOfByte)
                    {
                        currentByteArray.CopyTo(newByteArray, iCurrentDstIndex);
                        iCurrentDstIndex += currentByteArray.Length;
                    }
                   
                    loadStream = new MemoryStream(newByteArray);
                }
                else
                {
                     
                    if (!System.IO.File.Exists(currentFilePath))
                    {
                        ValbezoDebug.LogWarning("[Save] No save data was found.");
                        saveData = new UserSettings();
                        return EUserSettingsResult.FileNotExist;
                    }

                     loadStream = System.IO.File.Open(currentFilePath, FileMode.Open);
                }

                // Convert to Json
                BinaryFormatter bFormatter = new BinaryFormatter();
                // The binder must be set before Deserialize so that type names recorded by another
                // build resolve against this assembly.
                bFormatter.Binder = new VersionDeserializationBinder();
                try
                {
                    loadedDataBase = (Valbezo.Game.SaveData)bFormatter.Deserialize(loadStream);
                }
                finally
                {
                    // Closing in finally releases the file or memory stream even when
                    // deserialization throws.
                    loadStream.Close();
                }
                // MiniJSON turns Data into the JSON text that the UserSettings(string) constructor
                // takes.
                jsonRead = MiniJSON.Json.Serialize(loadedDataBase.Data);
            }
            catch(Exception e)
            {
                ValbezoDebug.LogError("[Save] An exception occurred while loading data: " + e.Message);
                loadSuccess = false;
            }
            
            if(loadSuccess && jsonRead != null)
            {
                ValbezoDebug.Log("[Save] Successfully loaded save data.");
                saveData = new UserSettings(jsonRead);
                return EUserSettingsResult.Success;
                
            }
            else
            {
                ValbezoDebug.LogError("[Save] Could not load data.");
                saveData = new UserSettings();
                // Failures return FileNotExist rather than an error code, so UserSettingsSystem
                // ends up with empty settings either way, exactly as when no legacy save exists.
                return EUserSettingsResult.FileNotExist;
            }
        }

        public EUserSettingsResult CleanSave()
        {
            return EUserSettingsResult.FeatureUnavailable;
        }
    	

    }


    /// <summary>
    /// A SerilizationBinder that reads the types the phone build named in its script assembly,
    /// Assembly-CSharp (also inside generic arguments), from this build's assembly
    /// </summary>
    public sealed class VersionDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Both names must be non-empty, otherwise null is returned. Each "Assembly-CSharp" in them
        /// is replaced by this assembly's simple name, and the pair is joined as "type, assembly"
        /// for Type.GetType, which returns null when no such type is found. If this assembly is
        /// itself named Assembly-CSharp the replacement changes nothing.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
            {
                Type typeToDeserialize = null;
 
                string thisAssembly = Assembly.GetExecutingAssembly().GetName().Name;
                assemblyName = assemblyName.Replace("Assembly-CSharp", thisAssembly);
                typeName = typeName.Replace("Assembly-CSharp", thisAssembly);
 
                // The following line of code returns the type.
                typeToDeserialize = Type.GetType(String.Format("{0}, {1}", 
                    typeName, assemblyName));
 
                return typeToDeserialize;
            }
 
            return null;
        }
    }
}
