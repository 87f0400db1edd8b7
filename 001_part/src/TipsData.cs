/*
 * One tip entry: a sprite, a localisation key and an unlock level, with a locally saved flag
 * recording whether it was shown.
 */
using UnityEngine;
using System;
using Valbezo;

[Serializable]
public class TipsData
{
	public string SpriteName; // ( "SpriteName" )
	public string DescKeyLoc; // ( "Menu_TipsDesc_XXX" )
    public int UnlockLevel = -1;

	public bool IsAlreadyDisplayed()
	{
		bool _bIsAlreadyDisplayed;
		// The flag is stored under DescKeyLoc plus "_Displayed"; a missing entry counts as not
		// displayed.
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.LOCAL, DescKeyLoc + "_Displayed", out _bIsAlreadyDisplayed))
			_bIsAlreadyDisplayed = false;
		return _bIsAlreadyDisplayed;
	}

	public void SetDisplayed()
	{
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.LOCAL, DescKeyLoc + "_Displayed", true);
	}

	public bool CanBeDisplayed()
	{
	    // An UnlockLevel of -1 or 0 means always available; otherwise level index UnlockLevel-1
	    // must be unlocked, so 3 checks index 2.
	    if (UnlockLevel == -1 || UnlockLevel == 0)
            return true;

	    bool isLevelUnlocked = (HighLevelGameFlow.IsLevelUnlocked(UnlockLevel-1) == HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED);
	    return isLevelUnlocked;
	}
}
