namespace SkinningSample.GamePlay.Disc
{
    /// <summary>
    /// The kind of a curved shot, sent as the byte that the receiver reads as ShotTypes.
    /// </summary>
    enum PowerType : byte
    {
        Circular = 1,
        Spiral = 2
    }
}
