/*
 * Unlocks and shows Google Play Games achievements only while MainActivity.GoogleApi exists and is
 * connected; otherwise both calls do nothing.
 */
using Android.Gms.Games;
using Microsoft.Xna.Framework;

namespace EMMA.Droid
{
	/// <summary>
	/// Achievements through Google Play Games; an identifier n is the achievement "achievement_n".
	/// </summary>
	class AndroidAchievementManager : IAchievementManager
	{
		/// <summary>
		/// Request code under which the achievements activity is started.
		/// </summary>
		const int RC_ACHIEVEMENTS = 9003;

		public void UnlockAchievement(Game game, int identifier)
		{
			if (MainActivity.GoogleApi != null && MainActivity.GoogleApi.IsConnected)
				GamesClass.Achievements.Unlock(MainActivity.GoogleApi, "achievement_" + identifier);
		}

		public void ShowAchievements(Game game)
		{
			if (MainActivity.GoogleApi != null && MainActivity.GoogleApi.IsConnected)
				Game.Activity.StartActivityForResult(GamesClass.Achievements.GetAchievementsIntent(MainActivity.GoogleApi), RC_ACHIEVEMENTS);
		}
	}
}
