namespace SkinningSample.Input
{
    /// <summary>
    /// A stick direction in eight sectors, player-relative: F is towards the opponent, U up;
    /// N is neutral.
    /// </summary>
    enum InputState8D
    {
        N, F, UF, U, UB, B, DB, D, DF
    }
}
