// Stand-in for Google Play Games' PlayGamesClientConfiguration and its Builder: the client settings (none are set by the game).
namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
