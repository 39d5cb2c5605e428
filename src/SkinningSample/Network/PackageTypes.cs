namespace SkinningSample.Network
{
    /// <summary>
    /// The leading byte of every packet: the match packets NetworkManager sends and the NGS*
    /// matchmaking packets NetworkGameStarter sends share this one byte space.
    /// </summary>
    enum PackageTypes : byte
    {
        None,
        Normal,
        Roll,
        HoldingDisc,
        Shot,
        OnCastPosition,
        DiscBump,
        YouScore,
        WantToEndRound,
        ReturnToPlay,
        startingMatch,
        startingRound,
        endingRound,
        endingMatch,
        NGSAccept,
        NGSCharSelect,
        NGSLoading
    }
}
