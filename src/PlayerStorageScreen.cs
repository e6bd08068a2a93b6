/*
 * A screen that makes sure the active player is signed in and has a connected storage device
 * before moving on. While an overlay is shown or the Guide is open, it waits. If nobody is signed
 * in, it opens sign-in once and goes back to the previous screen on a later check. With a
 * connected device it goes to the screen given at construction or to a new GameSelectScreen.
 * Otherwise it reopens the storage selector, first after 0.03 seconds and then every second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class PlayerStorageScreen : TitleScreen
    {
        bool TriedSignIn; 
        /// <summary>
        /// The first selector opens after 0.03 seconds; later attempts are one second apart.
        /// </summary>
        float TryTimer = 0.03f;
        Screen m_PrevScreen;
        Screen m_NextScreen;

        public PlayerStorageScreen(Game game) : base(game) { SetMuted(true); }
        public PlayerStorageScreen(Game game, Screen screen) : base(game) { SetMuted(true); m_NextScreen = screen; }

        private void StorageSelectedCallback(IAsyncResult ar)
        {
            // Runs when the selector closes. The chosen device is stored globally so the next
            // Update can see it.
            CaveInGame.PlayerStorageDevice = Guide.EndShowStorageDeviceSelector(ar);
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_PrevScreen = prevScreen;
            base.OnEnterScreen(prevScreen);
        }
        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (overlay != null)
                return base.Update(time, elapsedTime); 

            // The Guide is visible while sign-in or the selector is open, and nothing is checked
            // until it closes.
            if (!Guide.IsVisible)
            {
                SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[Screen.GetActivePlayerIndex()];
               
                if (signedInGamer == null)
                {
                    if (TriedSignIn == false)
                    {
                        // Opens one sign-in pane and does not require an online profile.
                        Guide.ShowSignIn(1, false);
                        TriedSignIn = true;
                    }
                    else
                    {
                        // Still no gamer after the sign-in attempt means the Guide closed without
                        // a sign-in, so control goes back to the previous screen.
                        return m_PrevScreen;
                    }
                }
                else if (CaveInGame.PlayerStorageDevice != null && CaveInGame.PlayerStorageDevice.IsConnected)
                {
                    if (m_NextScreen != null)
                    {
                        return m_NextScreen;
                    }
                    else
                    {
                        return new GameSelectScreen(GameInstance);
                    }
                }
                else
                {
                    TryTimer -= (float)elapsedTime.TotalSeconds;
                    if (TryTimer <= 0.0f)
                    {
                        // The one-second wait keeps the selector from being requested again on
                        // every frame.
                        TryTimer = 1f;
                        Guide.BeginShowStorageDeviceSelector(Screen.GetActivePlayerIndex(), StorageSelectedCallback, "SelectPlayerStorage");
                    }
                }
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            base.Render();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
