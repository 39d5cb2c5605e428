namespace SkinningSample.Input
{
    /// <summary>
    /// The button recorded in a frame: none, A or B.
    /// </summary>
    enum InputStateButtons
    {
        N, A, B
    }
}
