/*
 * Reads string, float and int values from Unity PlayerPrefs by key and returns each unchanged; a
 * missing key yields PlayerPrefs' default.
 */
using UnityEngine;

public class WindowsStoreOldPlayerPrefs 
{

    public WindowsStoreOldPlayerPrefs()
    {
    }

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public static float GetFloat(string key)
    {
        return PlayerPrefs.GetFloat(key);
    }

    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key);
    }
    	
}
