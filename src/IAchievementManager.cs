/*
 * Contract to unlock an achievement by integer identifier and to show achievements for a Game.
 */
using Microsoft.Xna.Framework;

namespace EMMA {
    interface IAchievementManager {
        void UnlockAchievement(Game game, int identifier);
        void ShowAchievements(Game game);
    }
}
