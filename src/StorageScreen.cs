/*
 * Waits until a storage device is available before going on to the title screen. Until one is
 * connected or chosen, it opens the system storage selector, retrying once per second while the
 * Guide is not visible. Once storage is ready, it loads settings, high scores and strings. If no
 * locale is set, it picks Spanish or English from the UI culture and reloads the strings, then
 * returns a new TitleScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using System.Globalization;

namespace CaveIn
{
    public class StorageScreen : TitleScreen
    {
        /// <summary>
        /// Set by the selector callback, which can run outside Update.
        /// </summary>
        bool StorageSelected = false;
        /// <summary>
        /// The first selector opens 0.1 seconds after entry, and later tries come every second.
        /// </summary>
        float TryTimer = 0.1f;

        public StorageScreen(Game game) : base(game)
        {
            SetMuted(true);
        }

        /// <summary>
        /// Completes the async selector, stores its result as the game-wide storage device and
        /// flags the choice as made.
        /// </summary>
        private void StorageSelectedCallback(IAsyncResult ar)
        {
            CaveInGame.StorageDevice = Guide.EndShowStorageDeviceSelector(ar);
            StorageSelected = true;
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }
            
            // The screen moves on when a connected device exists, or once the selector has
            // returned.
            if ((CaveInGame.StorageDevice != null
                && CaveInGame.StorageDevice.IsConnected) || StorageSelected)
            {
                (GameInstance as CaveInGame).LoadSettings();
                (GameInstance as CaveInGame).LoadHighScoreTable();
                (GameInstance as CaveInGame).LoadStrings();
                if (CaveInGame.Settings.Locale == StringTable.eLocale.Unknown)
                {
                    int LCID = CultureInfo.CurrentUICulture.LCID;
                    // The low byte of an LCID is the primary language; for example, 3082 & 255 is
                    // 10.
                    int primaryLanguage = LCID & 255;

                    //Spanish=10
                    if (primaryLanguage == 10)
                    {
                        CaveInGame.Settings.Locale = StringTable.eLocale.Spanish;
                    }
                    else
                    {
                        CaveInGame.Settings.Locale = StringTable.eLocale.English;
                    }

                    // The strings are reloaded here because the locale was only just chosen.
                    CaveInGame.StringTable.LoadStrings(CaveInGame.Settings.MediaPath + "Locale\\", CaveInGame.Settings.Locale);
                }
                return new TitleScreen(GameInstance);
            }
            else if (!Guide.IsVisible && !StorageSelected)
            {
                TryTimer -= (float)elapsedTime.TotalSeconds;

                // The timer is reset before the call, so a new selector is requested at most once
                // per second.
                if (TryTimer <= 0f)
                {
                    TryTimer = 1f;
                    Guide.BeginShowStorageDeviceSelector(StorageSelectedCallback, null);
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
