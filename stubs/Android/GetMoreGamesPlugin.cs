/*
 * Stand-in for the phone's Java plug-in com.valbezo.getmoregames.GetMoreGamesPlugin: the "more
 * games" screen, counted in memory.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.getmoregames.GetMoreGamesPlugin")]
	public class GetMoreGamesPlugin
	{
		static readonly GetMoreGamesPlugin s_instance = new GetMoreGamesPlugin();

		public static GetMoreGamesPlugin instance()
		{
			return s_instance;
		}

		public int DisplayCount { get; private set; }

		/// <summary>Shows the screen; answers that it was shown.</summary>
		public bool displayGMG()
		{
			PluginLog.Call("GetMoreGames", "displayGMG");
			DisplayCount++;
			return true;
		}
	}
}
