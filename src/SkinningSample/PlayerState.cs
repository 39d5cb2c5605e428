namespace SkinningSample
{
    /// <summary>
    /// What a character is doing. Each value is also the index of the animation range the
    /// Character constructor fills for it (range 0 is the default loop, range 5 mirrors it).
    /// </summary>
    enum PlayerState
    {
        Rest = 0,
        Run = 1,
        Shooting = 3,
        Recieving = 4,
        HoldingDisc = 5,
        Rolling = 6,
        BumpingDisc = 7,
        CastingSuperShot = 8
    }
}
