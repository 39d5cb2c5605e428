namespace GameStateManagement
{
    /// <summary>
    /// A menu entry that either of two players can pick; originalText keeps the plain name.
    /// </summary>
    public class MenuEntryTwoPlayers : MenuEntry
    {
        public MenuEntryTwoPlayers(string text)
            : base(text)
        {
            originalText = text;
        }

        public string originalText { get; private set; }

        public bool isSelectedByP1 { get; set; }

        public bool isSelectedByP2 { get; set; }
    }
}
