namespace GameStateManagement
{
    /// <summary>
    /// A menu entry that either of two players can pick; its text marks who picked it, while
    /// originalText keeps the plain name.
    /// </summary>
    public class MenuEntryTwoPlayers : MenuEntry
    {
        bool selectedByP1, selectedByP2;

        public MenuEntryTwoPlayers(string text)
            : base(text)
        {
            originalText = text;
        }

        public string originalText { get; private set; }

        public bool isSelectedByP1
        {
            get { return selectedByP1; }
            set { selectedByP1 = value; SetText(); }
        }

        public bool isSelectedByP2
        {
            get { return selectedByP2; }
            set { selectedByP2 = value; SetText(); }
        }

        void SetText()
        {
            Text = originalText + (selectedByP1 ? " (P1)" : "") + (selectedByP2 ? " (P2)" : "");
        }
    }
}
