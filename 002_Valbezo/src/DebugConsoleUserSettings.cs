/*
 * Debug console commands for player saves, grouped under the "UserSettings" category. Each command
 * takes the console's object[] arguments and hands off either to UserSettingsSystem for the local
 * save or to DistantUserSettingsSystem for the server copy, whose asynchronous callbacks only log
 * the result status. Methods ending in Params supply argument suggestions for the command of the
 * same name. OnGUI keeps drawing the integer that ChangeVarForTest writes, so its value is visible
 * on screen after saving, fetching or loading.
 */
using Valbezo;
using System.Collections.Generic;
using UnityEngine;

public class DebugConsoleUserSettings : MonoBehaviour, IDebugConsoleModule
{
    /// <summary>
    /// Category name under which these commands are grouped in the console.
    /// </summary>
    public string NameAsCategory { get { return "UserSettings"; } }

    private GUIStyle _textStyle;

    public bool RelevantAsCategory()  { return true; }
    /// <summary>
    /// No extra command names are listed here.
    /// </summary>
    public List<string> GetCommands() { return new List<string>(); }

    /// ---- Boucle principale ----

    // Use this for initialization
    void Awake()
    {
        // Built once here because OnGUI runs several times per frame and reuses it.
        _textStyle = new GUIStyle();
        _textStyle.normal.textColor = Color.red;
        _textStyle.fontSize = 15;
        _textStyle.alignment = TextAnchor.MiddleCenter;
        _textStyle.fontStyle = FontStyle.Bold;
    }

    /// ---- Commands ----

    public void SaveGame(object[] args)
    {
        UserSettingsSystem.Instance.Save();
    }

    public void LoadGame(object[] args)
    {
        UserSettingsSystem.Instance.Load();
    }

    public void DeleteSaveFile(object[] args)
    {
        // Clears the local save first, then the server copy; the server callback drops its result,
        // so a failed remote delete goes unreported.
        UserSettingsSystem.Instance.CleanSave();
        DistantUserSettingsSystem.Instance.CleanSave((attemptResult) => { });
    }

    public void PrintCurrentSave(object[] args)
    {
        ValbezoDebug.Log(UserSettingsSystem.CurrentSave.ToString());
    }

    public void SaveOnServer(object[] args)
    {
        // Returns at once; the status is only logged when the server call completes.
        DistantUserSettingsSystem.Instance.SaveOnServer((result) =>
        {
            ValbezoDebug.Log("[DebugConsoleUserSettings] SaveOnServer completed with status: " + result.ToString());
        });
    }

    public void RetrieveAndCacheFromServer(object[] args)
    {
        DistantUserSettingsSystem.Instance.RetrieveAndCacheFromServer((result) =>
        {
            ValbezoDebug.Log("[DebugConsoleUserSettings] RetrieveAndCacheFromServer completed with status: " + result.ToString());
        });
    }

    public void LoadFromCache(object[] args)
    {
        // Works on the copy that RetrieveAndCacheFromServer stored, so that command normally runs
        // first.
        DistantUserSettingsSystem.Instance.LoadFromCacheAndAutoResolveConflicts((loadRes) =>
        {
            ValbezoDebug.Log("[DebugConsoleUserSettings] LoadFromCacheAndAutoResolveConflicts completed with status: " + loadRes.ToString());
        });
    }

    public void SendSaveDataViaEmail(object[] args)
    {
        // Double quotes are backslash-escaped, then the whole save JSON is percent-encoded for the
        // mailto URL.
        Application.OpenURL("mailto:devs@studio.example?subject=SaveData&body=" +
            System.Uri.EscapeDataString(UserSettingsSystem.CurrentSave.ToJson().Replace("\"", "\\\"")));
    }

    public void TestConflict(object[] args)
    {
        // Reads two local debug save files to exercise the conflict resolver offline.
        var us1 = new UserSettingsSerializerLocalFile("SaveDataDebug1.json");
        var us2 = new UserSettingsSerializerLocalFile("SaveDataDebug2.json");

        UserSettings save1, save2;

        us1.Load(out save1);
        us2.Load(out save2);

        // If either file fails to load, the method returns without logging anything.
        if(save1 != null && save2 != null)
        {
            // Merge rules come from a resource file.
            var resolver = UserSettingsResolverFromConfigFile.CreateFromResource("UserSettingsConflictsRules.json", false);

            resolver.SolveConflict((result, resolvedSave) => {
                if(result == EUserSettingsResult.Success)
                {
                    ValbezoDebug.Log("[DebugConsoleUserSettings] Conflict resolution successful.");

                    // The merged save is written to a third file only when resolution succeeds.
                    var serializer = new UserSettingsSerializerLocalFile("SaveDataDebug3.json");
                    serializer.Save(resolvedSave);
                } else
                {
                    ValbezoDebug.Log("[DebugConsoleUserSettings] Conflict resolution failed.");
                }
            }, save1, save2);
        }
    }

    public List<string> SetSaveLoadServerFakeResultParams(List<string> chosenArguments)
    {
        // With no argument chosen yet, every EUserSettingsResult name is offered; once one is
        // picked, null signals no further suggestions.
        if (chosenArguments.Count == 0)
        {
            var allEnumStrings = System.Enum.GetNames(typeof(EUserSettingsResult));
            var asList = new List<string>(allEnumStrings);
            return asList;
        }

        return null;
    }

    public void SetSaveLoadServerFakeResult(object[] args)
    {
        // An empty args array throws here; otherwise the command only logs a warning.
        string firstArg = args[0].ToString();

        ValbezoDebug.LogWarning("[DebugConsoleUtils] SetSaveLoadServerFakeResult only works from Editor.");
    }


    public void ChangeVarForTest(object[] args)
    {
        string newVariableValue = args[0].ToString();

        // Int32.Parse throws on non-numeric input such as "abc"; "42" stores 42 under the Player
        // dictionary.
        UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, "TestForDistantSave", System.Int32.Parse(newVariableValue));

    }


    /// ---- GUI ----

    private void OnGUI()
    {
        int distantVar;
        // Draws nothing until the value exists in the current save, in an 80x80 box near the
        // top-right corner.
        if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, "TestForDistantSave", out distantVar))
        {
            Rect textPos = new Rect(Screen.width - 90, 2, 80, 80);
            GUI.Label(textPos, "DistantVar : " + distantVar, _textStyle);
        }
    }
}
