// Stand-in for XNA 4.0's Guide (Microsoft.Xna.Framework.GamerServices): the licence check and the store.
// The game runs unpaid (trial) unless a test's own call turns trial off; the store stand-in never completes a
// purchase, so nothing in the game leaves trial.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool isTrialMode = true;

        /// <summary>
        /// True while the game has not been bought.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        /// <summary>
        /// The player the store was last shown to, or null if it was never shown.
        /// </summary>
        public static PlayerIndex? MarketplaceShownTo { get; private set; }

        /// <summary>
        /// Shows the store to the player. No purchase ever completes here, so IsTrialMode keeps its value.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            MarketplaceShownTo = player;
        }

        /// <summary>
        /// Test only: turns the trial off (false) or back on (true).
        /// </summary>
        public static void SetTrialModeForTests(bool trial)
        {
            isTrialMode = trial;
        }
    }
}
