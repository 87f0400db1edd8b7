/*
 * Stores UserSettings as plain JSON text in one file whose path is fixed at construction. Save
 * overwrites the whole file, Load reads all of it back and CleanSave deletes it, each logging
 * exceptions and returning UnknowError for them. Load reports FileNotExist only when the file is
 * absent, the one result on which UserSettingsSystem falls back to the legacy reader.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Valbezo
{
    public class UserSettingsSerializerLocalFile: IUserSettingsSerializer
    {
        string _currentFilePath;

        public UserSettingsSerializerLocalFile(string path)
        {
            _currentFilePath = path;
        }

        public EUserSettingsResult Save(UserSettings saveData)
        {

            string json = saveData.ToJson();
            string path = _currentFilePath;
            try
            {
                // The save folder is made on first save (a fresh data folder has none yet).
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                // FileMode.Create truncates an existing file, so a shorter save leaves no trailing
                // bytes from the previous one.
                using (Stream out_stream = System.IO.File.Open(path,FileMode.Create))
                {
                    StreamWriter streamWriter = new StreamWriter(out_stream);        
                    streamWriter.Write(json);
                    // The flush must come before the stream closes: closing out_stream directly
                    // does not push the writer's buffered text, which would leave the file empty
                    // or cut short.
                    streamWriter.Flush();
                    out_stream.Close();
                }
            }
            catch(Exception e)
            {
                ValbezoDebug.LogError("[Save] An exception has occurred while saving data: " + e.Message);
                return EUserSettingsResult.UnknowError;
            }
            ValbezoDebug.Log("[Save] Successfully saved data.");
            return EUserSettingsResult.Success;
        }

        public EUserSettingsResult Load(out UserSettings saveData)
        {
            string path = _currentFilePath;
            bool loadSuccess = true;
            String jsonRead = null;
            try 
            {
                Stream load_stream = null;
                // Checked first so that a missing file gives FileNotExist and an empty
                // UserSettings instead of an exception.
                if (!System.IO.File.Exists(path))
                {
                    saveData = new UserSettings();
                    return EUserSettingsResult.FileNotExist;
                }

                load_stream = System.IO.File.Open(path, FileMode.Open);

                StreamReader streamReader  = new StreamReader(load_stream);
                // Disposing the reader also closes the file stream it wraps.
                using (streamReader)
                {
                    jsonRead = streamReader.ReadToEnd();
                }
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
                // A file that exists but cannot be read gives UnknowError, not FileNotExist, so no
                // legacy fallback happens in that case.
                return EUserSettingsResult.UnknowError;
            }
        }
        
        public EUserSettingsResult CleanSave()
        {
            EUserSettingsResult eResult = EUserSettingsResult.Success;
            try
            {
                // File.Delete does not throw when the file is absent, so cleaning with no save
                // still returns Success; a missing directory or a locked file does throw.
                System.IO.File.Delete(_currentFilePath);
            }
            catch(Exception e)
            {
                ValbezoDebug.LogWarning("[Save] UserSettingsSerializerLocalFile.CleanSave(). Could not delete: " + _currentFilePath + ". An exception has occurred: " + e.Message);
                eResult = EUserSettingsResult.UnknowError;
            }

            return eResult;
        }


    }
}
