// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices gamer types (Xbox Live profiles).
// There is one local profile, signed in by Guide.ShowSignIn; its gamertag is the operating
// system's user name.
namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag) : base(gamertag)
        {
        }

        public bool IsGuest { get { return false; } }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Allowed; the marketplace still buys nothing (Guide.ShowMarketplace).
        /// </summary>
        public bool AllowPurchaseContent { get { return true; } }
    }

    /// <summary>
    /// The gamer signed in on each pad; null until someone signs in there.
    /// </summary>
    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index] { get { return gamers[(int)index]; } }

        // One profile: signing it in on a pad signs it out of any other.
        internal void SignIn(PlayerIndex index, SignedInGamer gamer)
        {
            System.Array.Clear(gamers);
            gamers[(int)index] = gamer;
        }
    }

    /// <summary>
    /// Runs the Guide's pending work each frame (the keyboard input's callback).
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }
}
