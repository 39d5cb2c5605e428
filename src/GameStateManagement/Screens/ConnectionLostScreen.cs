namespace GameStateManagement.Screens
{
    /// <summary>
    /// A popup telling the player that the online opponent has gone; like the end menu, its one
    /// entry (or cancel) leads back to the main menu.
    /// </summary>
    public class ConnectionLostScreen : EndGameMenuScreen
    {
        public ConnectionLostScreen()
            : base("Connection lost: your online opponent is gone")
        {
        }
    }
}
