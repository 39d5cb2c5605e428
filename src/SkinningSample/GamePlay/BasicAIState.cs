namespace SkinningSample.GamePlay
{
    /// <summary>
    /// What BasicAI is doing on its way to a goal position and orientation.
    /// </summary>
    enum BasicAIState
    {
        moving,
        Drifting,
        rotating,
        resting
    }
}

// BasicAI imports this namespace; nothing of the game lives in it.
namespace SkinningSample.Multilplayer.LocalMultiplayer
{
}
