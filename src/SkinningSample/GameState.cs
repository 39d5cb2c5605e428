namespace SkinningSample
{
    /// <summary>
    /// The phases of a match, from the vs sign to leaving the gameplay screen.
    /// </summary>
    enum GameState
    {
        Waiting,
        startingMatch,
        startingRound,
        inPlay,
        scoring,
        endingRound,
        endingMatch,
        leavingGameScreen,
        Finished
    }
}
