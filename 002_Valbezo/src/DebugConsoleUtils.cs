/*
 * Console commands under the "Utils" category for switching language, screen resolution and
 * quality preset, plus two toggles for on-screen overlays. Each Params method returns the valid
 * names for its command while no argument has been chosen, and null afterwards. Update counts
 * frames in one-second windows into lastFPS, and OnGUI draws that count and a hardware summary
 * while their flags are on.
 */
using Valbezo;
using System.Collections.Generic;
using UnityEngine;

public class DebugConsoleUtils : MonoBehaviour, IDebugConsoleModule
{
    public string NameAsCategory { get { return "Utils"; } }

    private bool _bShowGraphInfo = false;
    private bool _showFPS = false;
    /// <summary>
    /// Real time at which the current FPS counting window began; at zero, the first window is
    /// measured from startup.
    /// </summary>
    private float _fpsWindowStart;
    /// <summary>
    /// Frames counted so far in the current window.
    /// </summary>
    private int _framesInWindow;
    /// <summary>
    /// Last completed window's frame count, which is the value shown on screen.
    /// </summary>
    private int lastFPS;
    private GUIStyle _textStyle;
    private GUIStyle _fpsTextStyle;

    public bool RelevantAsCategory()  { return true; }
    public List<string> GetCommands() { return new List<string>(); }

    /// ---- Boucle principale ----

    // Use this for initialization
    void Awake()
    {

        _textStyle = new GUIStyle();
        _textStyle.normal.textColor = Color.red;
        _textStyle.fontSize = 15;
        _textStyle.alignment = TextAnchor.MiddleCenter;
        _textStyle.fontStyle = FontStyle.Bold;

        _fpsTextStyle = new GUIStyle();
        _fpsTextStyle.normal.textColor = Color.red;
        _fpsTextStyle.fontSize = 25;
        _fpsTextStyle.alignment = TextAnchor.MiddleCenter;
        _fpsTextStyle.fontStyle = FontStyle.Bold;
    }

    public List<string> SwitchLangParams(List<string> chosenArguments)
    {
        if (chosenArguments.Count == 0)
        {
            var listLanguages = new List<string>();
            foreach (SystemLanguage lang in ValbezoLocManager.listLanguagesDisplayed)
            {
                listLanguages.Add(lang.ToString());
            }

            return listLanguages;
        }
        return null;
    }

    public void SwitchLang(object[] args)
    {
        string firstArg = args[0].ToString();

        // Enum.Parse throws on a name that isn't a SystemLanguage, so a mistyped language aborts
        // the command.
        SystemLanguage forcedLanguage = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), firstArg);

        ValbezoLocManager.ForceCurrentLanguage(forcedLanguage, true);
    }

    //setresolution: [0-9]*x[0-9]*
    public void SetResolution(object[] args)
    {
        string firstArg = args[0].ToString();

        // Both number groups allow zero digits, so the pattern also matches inputs like "x720",
        // which are then rejected by TryParse.
        System.Text.RegularExpressions.Regex resolution = new System.Text.RegularExpressions.Regex("^(?<x>[0-9]*)x(?<y>[0-9]*)$");

        System.Text.RegularExpressions.Match match = resolution.Match(firstArg);

        int resX = 0, resY = 0;
        bool parseSucceeded = true;
        // Once any step fails, &= keeps the flag false, yet the later TryParse calls still run.
        parseSucceeded &= match.Success && match.Groups["x"].Success && match.Groups["y"].Success;
        parseSucceeded &= int.TryParse(match.Groups["x"].Value, out resX);
        // "1280x720" gives 1280 and 720; "99999999999x720" overflows int, so TryParse fails and an
        // error is logged.
        parseSucceeded &= int.TryParse(match.Groups["y"].Value, out resY);

        if (parseSucceeded)
        {
            // The third argument requests fullscreen.
            Screen.SetResolution(resX, resY, true);
        }
        else
        {
            Debug.LogError("Could not parse resolution from argument: " + firstArg);
        }
    }

    /// <summary>
    /// Ignores its arguments; each call flips the overlay on or off.
    /// </summary>
    public void ShowGraphicInfo(object[] args)
    {
        _bShowGraphInfo = !_bShowGraphInfo;

    }

    public void ShowFPS(object[] args)
    {
        _showFPS = !_showFPS;

    }

    public List<string> ForceGraphicConfigParams(List<string> chosenArguments)
    {
        if (chosenArguments.Count == 0)
        {
            var allEnumStrings = System.Enum.GetNames(typeof(QualityConfig));
            var asList = new List<string>(allEnumStrings);
            return asList;
        }

        return null;
    }

    public void ForceGraphicConfig(object[] args)
    {
        string firstArg = args[0].ToString();

        // Compares the argument with every QualityConfig name; a name with no match leaves the
        // current config unchanged without any message.
        foreach (QualityConfig config in System.Enum.GetValues(typeof(QualityConfig)))
        {
            if(firstArg == config.ToString())
                QualityConfigSystem.Instance.CurrentConfig = config;
        }

        
        
    }


    /// ---- GUI ----
    private void Update()
    {
        // Frames counted while under one second of real time since _fpsWindowStart; realtimeSinceStartup
        // keeps the count unaffected by timeScale.
        if (Time.realtimeSinceStartup - _fpsWindowStart <= 1f)
        {
            _framesInWindow++;
        }
        else
        {
            // The +1 counts the frame that closed the window: 59 counted frames followed by the
            // crossing frame shows 60.
            lastFPS = _framesInWindow + 1;
            _fpsWindowStart = Time.realtimeSinceStartup;
            _framesInWindow = 0;
        }
    }
    private void OnGUI()
    {
        if (_showFPS)
        {
            // Drawn in an 80x80 box near the top-right corner.
            Rect fpsTextPos = new Rect(Screen.width - 90, 2, 80, 80);
            GUI.Label(fpsTextPos, string.Empty + lastFPS, _fpsTextStyle);
        }

        if (_bShowGraphInfo)
        {
            int shadLev = SystemInfo.graphicsShaderLevel;
            int fillRate = SystemInfo.graphicsPixelFillrate;
            int vram = SystemInfo.graphicsMemorySize;
            int proc = SystemInfo.processorCount;

            // These GUI colors are global GUI state and stay set for every label drawn after them.
            GUI.color = Color.red;
            GUI.backgroundColor = Color.black;
            GUI.contentColor = Color.red;
            // Dark backdrop across the full width, from y 40 to 135.
            GUI.Box(new Rect(0, 40, Screen.width, 95), string.Empty);

            // Rows share the same right-side x and move down 15 pixels each, from y 10 to y 85.
            Rect txtPos2 = new Rect(Screen.width - 90, 10, 80, 80);
            GUI.Label(txtPos2, "Model : " + SystemInfo.deviceModel + " GraphProc : " + SystemInfo.graphicsDeviceName, _textStyle);

            txtPos2 = new Rect(Screen.width - 90, 25, 80, 80);
            GUI.Label(txtPos2, "Current GraphConfig : " + QualityConfigSystem.Instance.CurrentConfig, _textStyle);

            txtPos2 = new Rect(Screen.width - 90, 40, 80, 80);
            GUI.Label(txtPos2, "Config Auto : " + QualityConfigSystem.Instance.DefaultConfig, _textStyle);

            txtPos2 = new Rect(Screen.width - 90, 55, 80, 80);
            GUI.Label(txtPos2, "shaderlevel: " + shadLev + " fillrate " + fillRate + " vram " + vram + " cpus " + proc, _textStyle);

            txtPos2 = new Rect(Screen.width - 90, 70, 80, 80);
            GUI.Label(txtPos2, "ScreenRes: " + Screen.width + " X " + Screen.height, _textStyle);

            txtPos2 = new Rect(Screen.width - 90, 85, 80, 80);
            // Unity's masterTextureLimit: 0 means full-size textures, and each step up halves
            // their resolution.
            GUI.Label(txtPos2, "QualityTexture : " + QualitySettings.masterTextureLimit, _textStyle);
        }
    }

}
