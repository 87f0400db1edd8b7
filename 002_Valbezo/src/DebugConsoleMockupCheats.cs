/*
 * Serves as a sample debug-console module: it lists its command names, suggests arguments step by
 * step, and logs what a command receives. NameAsCategory is computed on first read and cached.
 * GetCommands returns the names only while _isRelevant is set. Each command X is paired with an
 * XParams method that gets the arguments chosen so far and returns the next choices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugConsoleMockupCheats : MonoBehaviour, IDebugConsoleModule
{
  #region IDebugConsoleModule implementation

  /// <summary>
  /// Null means the category name has not been computed yet. The NameAsCategory getter fills it on
  /// first read.
  /// </summary>
  private string _nameAsCategory = null;

  public string NameAsCategory {
    get {
      if (_nameAsCategory == null) {
        SetNameAsCategory();
      }
      return _nameAsCategory;
    }
  }

  [SerializeField]
  private bool _isRelevant = true;

  public bool RelevantAsCategory() {
    return _isRelevant;
  }

  /// <summary>
  /// Returns null, not an empty list, when the module is turned off in the inspector.
  /// </summary>
  public List<string> GetCommands() {
    List<string> commands = null;
    if (RelevantAsCategory()) {
      commands = new List<string>() {
        "DoNothing",
        "CheatCommands"
      };
    }
    return commands;
  }

  #endregion

  #region Private

  /// <summary>
  /// Takes the last dot-separated part of the runtime type name and removes every "DebugConsole" in
  /// it. For example, "DebugConsoleMockupCheats" becomes "MockupCheats".
  /// </summary>
  private void SetNameAsCategory() {
    string fullClassNameString = GetType().ToString();
    string[] fullClassNameDividedByPoints = fullClassNameString.Split('.');
    string className = fullClassNameDividedByPoints.Last();
    _nameAsCategory = className.Replace("DebugConsole", string.Empty);
  }

  #endregion

  #region General

  public List<object> DoNothingParams(List<object> chosenArguments) {
    return null;
  }

  public void DoNothing(object[] args) {
    ValbezoDebug.Log("[DebugConsole#MockupCheats] Done nothing");
  }

  #endregion

  #region CheatCommands

  /// <summary>
  /// With no arguments chosen, it offers the three top-level names. If the last choice was
  /// "GimmeMore", it offers the two follow-ups. Any other last choice, such as "BlackSheepWall",
  /// returns null.
  /// </summary>
  public List<string> CheatCommandsParams(List<string> chosenArguments) {
    // HINT: this is example of id dependent second argument
    if (chosenArguments.Count() == 0) {
      return new List<string>() {
        "BlackSheepWall",
        "PowerOverWhelming",
        "GimmeMore"
      };
    } else if (chosenArguments.Last() == "GimmeMore") {
      return new List<string>() {
        "ShowMeTheMoney",
        "ICanHazCheezBurger"
      };
    }
    return null;
  }

  public void CheatCommands(object[] args) {
    string argsString;
    // Every element of args must be a string or null, because Cast<string> throws on any other
    // type.
    string[] argsStrings = args.Cast<string>().ToArray();
    argsString = string.Join(", ", argsStrings);
    ValbezoDebug.Log("[DebugConsole" + _nameAsCategory + "#CheatCommands] Arguments: " + argsString);
  }

  #endregion
}
