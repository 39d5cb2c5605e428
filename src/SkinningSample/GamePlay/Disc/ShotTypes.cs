namespace SkinningSample
{
    /// <summary>
    /// The kind of a shot, the byte after PackageTypes.Shot. Curve and Spiral share their values
    /// with PowerType, which the curved trajectories write; VerticalSuperShot writes Linear.
    /// </summary>
    enum ShotTypes : byte
    {
        Linear = 0,
        Curve = (byte)GamePlay.Disc.PowerType.Circular,
        Spiral = (byte)GamePlay.Disc.PowerType.Spiral,
        German = 3,
        Spanish = 4
    }
}

// NetworkManager imports this namespace; it holds no type.
namespace SkinningSample.Sound
{
}
