// Stand-in for XNA 4.0's Gamer, SignedInGamer and the signed-in gamer slots (Microsoft.Xna.Framework.GamerServices),
// which MonoGame does not serve. Nobody is signed in unless a test signs a gamer in.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A gamer profile, known by its gamertag.
    /// </summary>
    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The gamers signed in on each controller; an empty slot is null.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }
    }

    /// <summary>
    /// The four controller slots. Only a test signs a gamer in or out.
    /// </summary>
    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        /// <summary>
        /// Test only: signs the gamer in on that controller.
        /// </summary>
        public void SignIn(PlayerIndex index, SignedInGamer gamer)
        {
            gamers[(int)index] = gamer;
        }

        /// <summary>
        /// Test only: signs out whoever is on that controller.
        /// </summary>
        public void SignOut(PlayerIndex index)
        {
            gamers[(int)index] = null;
        }
    }

    /// <summary>
    /// A gamer signed in on this console, as a test builds one.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag, bool isSignedInToLive, bool allowOnlineSessions)
            : base(gamertag)
        {
            IsSignedInToLive = isSignedInToLive;
            Privileges = new GamerPrivileges(allowOnlineSessions);
        }

        public bool IsSignedInToLive { get; private set; }

        public GamerPrivileges Privileges { get; private set; }
    }

    /// <summary>
    /// What the gamer's membership allows.
    /// </summary>
    public class GamerPrivileges
    {
        internal GamerPrivileges(bool allowOnlineSessions)
        {
            AllowOnlineSessions = allowOnlineSessions;
        }

        public bool AllowOnlineSessions { get; private set; }
    }
}
