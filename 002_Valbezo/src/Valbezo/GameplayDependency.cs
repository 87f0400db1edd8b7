/*
 * Met when the named gameplay condition holds. The game defines no gameplay conditions of its
 * own, so a condition is a flag in the player save (section Player, key = the condition's name):
 * met when the flag is stored as true.
 */
namespace Valbezo
{
	public class GameplayDependency : Dependency
	{
		private string _conditionName;

		public GameplayDependency(string conditionName)
		{
			_conditionName = conditionName;
		}

		public override bool IsDependencySatisfied()
		{
			bool met;
			return UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, _conditionName, out met) && met;
		}

		/// <summary>
		/// Purchases do not change gameplay, so the virtual answer is the live one.
		/// </summary>
		public override bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave)
		{
			return IsDependencySatisfied();
		}

		public override bool CheckIntegrity()
		{
			if (string.IsNullOrEmpty(_conditionName))
			{
				ValbezoDebug.LogError("[GameplayDependency] Empty gameplay condition name.");
				return false;
			}
			return true;
		}

		public override bool IsGameplayDependency
		{
			get { return true; }
		}
	}
}
