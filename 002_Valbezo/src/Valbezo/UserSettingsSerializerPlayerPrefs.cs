/*
 * Stores UserSettings JSON in Unity PlayerPrefs, split across numbered string keys. Save turns the
 * JSON into bytes, cuts them into 450-byte pieces and stores each as base64 under "UserSettings",
 * "UserSettings1" and so on; Load reads keys from index 0 until one is missing, decodes and joins
 * them, and reads the result as text. Both methods rely on the same key naming and on the rule
 * that the first missing key ends the data.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System;
using System.IO;

namespace Valbezo
{
    public class UserSettingsSerializerPlayerPrefs : IUserSettingsSerializer
    {

        public UserSettingsSerializerPlayerPrefs()
        {
        }
    
    
        //
        // Save File Infos
        //

        private static string GetSavePlayerPrefName(int iPlayerPrefKey)
        {
            // Index 0 has no suffix: 0 gives "UserSettings", 3 gives "UserSettings3".
            string beginSaveFileName = "UserSettings";
            if( iPlayerPrefKey > 0) beginSaveFileName += iPlayerPrefKey;
            return beginSaveFileName;
        }

        //
        // Implements IUserSettingsSerializer
        //
        public EUserSettingsResult Save(UserSettings saveData)
        {
            string json = saveData.ToJson();

            try
            {
                Stream stream = new System.IO.MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(json);
                writer.Flush();

                //
                // Split content into chunk of 450 bytes (500 bytes is used by UWSA for playerpref size
                //
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int iMaxPlayerPrefLength = 450;

                    int counter = 0;
                    reader.BaseStream.Position = 0;
                    // A 1000-byte JSON gives pieces of 450, 450 and 100 bytes under indices 0, 1
                    // and 2, stored as base64 strings of 600, 600 and 136 characters.
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        byte[] readBytes = new byte[iMaxPlayerPrefLength];
                        readBytes = reader.ReadBytes(iMaxPlayerPrefLength); //Make sure that you have called reader.BaseStream.Position = 0 before
                        // The cut is by bytes, so a multi-byte character can straddle two pieces;
                        // Load joins the bytes before decoding, which restores it.
                        string currentEncodedPortion =  System.Convert.ToBase64String(readBytes);
                        PlayerPrefs.SetString(GetSavePlayerPrefName(counter), currentEncodedPortion);
                        ++counter;
                    }
                    // Removing only the key right after the last piece is enough, because Load
                    // stops at the first missing key and never reaches pieces left by a longer
                    // earlier save. With empty JSON no piece is written and key 0 itself is
                    // removed.
                    PlayerPrefs.DeleteKey(GetSavePlayerPrefName(counter));
                }


                // PlayerPrefs.Save writes the values to disk now instead of waiting for the
                // application to quit.
                PlayerPrefs.Save();

                stream.Close();
            }
            catch (Exception e)
            {
                ValbezoDebug.LogError("[Save] An exception has occurred while saving data: " + e.Message);
                return EUserSettingsResult.UnknowError;
            }

            ValbezoDebug.Log("[Save] Successfully saved data.");
            return EUserSettingsResult.Success;
        }

        public EUserSettingsResult Load(out UserSettings saveData)
        {
            bool loadSuccess = true;
            String jsonRead = null;
            try
            {
                Stream stream = null;


                // Fetch raw data from player pref
                List<byte[]> arrayOfByte = new List<byte[]>();
                int iCounterPlayerPref = 0;
                while(true)
                {
                    string savePlayerPrefName = GetSavePlayerPrefName(iCounterPlayerPref);
                    // Unlike the legacy reader, an empty value does not stop the loop; it decodes
                    // to zero bytes and the next key is tried.
                    if(!PlayerPrefs.HasKey(savePlayerPrefName) )
                    {
                        break;
                    }
                    string currentValue = PlayerPrefs.GetString(savePlayerPrefName);
                    byte[] bytesReadFromPlayerPref = System.Convert.FromBase64String(currentValue);

                    arrayOfByte.Add(bytesReadFromPlayerPref);

                    ++iCounterPlayerPref;
                }

                // No key 0 means no save, reported as FileNotExist so UserSettingsSystem can try
                // the legacy data.
                if(arrayOfByte.Count == 0)
                {
                    ValbezoDebug.LogWarning("[Save] No save data was found.");
                    saveData = new UserSettings();
                    return EUserSettingsResult.FileNotExist;
                }

                // Concat data
                int iTotalLength = 0;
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

                stream = new MemoryStream(newByteArray);
                StreamReader streamReader = new StreamReader(stream);
                using (streamReader)
                {
                    jsonRead = streamReader.ReadToEnd();
                }
                stream.Close();

            }
            catch (Exception e)
            {
                ValbezoDebug.LogError("[Save] An exception occurred while loading data: " + e.Message);
                loadSuccess = false;
            }

            if (loadSuccess && jsonRead != null)
            {
                ValbezoDebug.Log("[Save] Successfully loaded save data.");
                saveData = new UserSettings(jsonRead);
                return EUserSettingsResult.Success;
            }
            else
            {
                ValbezoDebug.LogError("[Save] Could not load data.");
                saveData = new UserSettings();
                // Bad base64 or unreadable text ends here as UnknowError, which does not trigger
                // the legacy fallback.
                return EUserSettingsResult.UnknowError;
            }
        }
        
        public EUserSettingsResult CleanSave()
        {
            // Every chunk goes, so the next Load finds no save instead of a JSON tail.
            for (int i = 0; PlayerPrefs.HasKey(GetSavePlayerPrefName(i)); ++i)
            {
                PlayerPrefs.DeleteKey(GetSavePlayerPrefName(i));
            }
            PlayerPrefs.Save();
            return EUserSettingsResult.Success;
        }
    	


    }
}
