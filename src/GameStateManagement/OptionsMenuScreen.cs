using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// options menu implementation
    /// </summary>
    internal class OptionsMenuScreen : MenuScreen
    {
        MenuEntry vibrationMenuEntry;
        MenuEntry networkingMenuEntry;
        MenuEntry difficultyEntry;
        /// <summary>
        /// These static values hold their setting for as long as the process runs, with no saving
        /// to storage.
        /// </summary>
        public static bool networkingActive = true;
        public static bool vibrationActive = true;
        /// <summary>
        /// Ranges from 0 to 100; the menu wraps past 100 back to 0.
        /// </summary>
        public static int difficulty = 50;

        /// <summary>
        /// constructor
        /// </summary>
        public OptionsMenuScreen()
            : base("Options")
        {
            // Create our menu entries.
            vibrationMenuEntry = new MenuEntry(string.Empty);
            networkingMenuEntry = new MenuEntry(string.Empty);
            difficultyEntry = new MenuEntry(string.Empty);
            SetMenuEntryText();
            MenuEntry back = new MenuEntry("Back");

            // Hook up menu event handlers.
            networkingMenuEntry.Selected += networkingMenuEntrySelected;
            difficultyEntry.Selected += difficultyMenuEntrySelected;
            vibrationMenuEntry.Selected += vibrationMenuEntrySelected;
            back.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(vibrationMenuEntry);
            MenuEntries.Add(networkingMenuEntry);
            MenuEntries.Add(difficultyEntry);
            MenuEntries.Add(back);
        }


        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        private void SetMenuEntryText()
        {
            vibrationMenuEntry.Text = "Controller vibration: " + (vibrationActive ? "on" : "off");
            networkingMenuEntry.Text = "Xbox LIVE matches: " + (networkingActive ? "on": "off");
            difficultyEntry.Text = "Difficulty: " + difficulty;
            
        }


        /// <summary>
        /// enable/disable LIVE matches
        /// </summary>
        void networkingMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            networkingActive = !networkingActive;

            SetMenuEntryText();
        }


        /// <summary>
        /// enable/disable vibration
        /// </summary>
        void vibrationMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            vibrationActive = !vibrationActive;

            SetMenuEntryText();
        }


        /// <summary>
        /// changes the difficulty
        /// </summary>
        void difficultyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Steps by one per press, so going from 50 to 49 takes 100 presses through the wrap.
            difficulty++;
            if (difficulty > 100) difficulty = 0;

            SetMenuEntryText();
        }
    }
}
