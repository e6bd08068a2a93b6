/*
 * Resolves CaveInTexture enum values to content paths and loads the matching textures through the
 * game's ContentManager. GetTexture first turns each player-relative value (Player1, Player2 and
 * their Anim and Big forms) into a fixed red or blue texture according to GameData.PlayerSelected.
 * It then uses the enum's integer value as an index into textureNames, so the enum order must
 * match the array order. LoadTexture puts Settings.MediaPath in front of either that path or a
 * name relative to the Textures folder.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public static class CaveInTextureSet
    {
        /// <summary>
        /// All the textures that can be used as CaveInTextures.
        /// </summary>
        private static string[] textureNames = new string[] {
            "Textures\\UI\\TitleBkg01",
            "Textures\\UI\\TitleBkg02",
            "Textures\\UI\\TitleBkg03",
            "Textures\\UI\\TitleBkg04",
            "Textures\\UI\\Player_Red",
            "Textures\\UI\\Player_Blue",
            "Textures\\UI\\Player_Reda",
            "Textures\\UI\\Player_Bluea",
            "Textures\\UI\\Minera",
            "Textures\\UI\\Player_RedBig",
            "Textures\\UI\\Player_BlueBig",
            "Textures\\UI\\rock_blue",
            "Textures\\UI\\rock_cyan",
            "Textures\\UI\\rock_green",
            "Textures\\UI\\rock_orange",
            "Textures\\UI\\rock_purple",
            "Textures\\UI\\rock_red",
            "Textures\\UI\\rock_yellow",
            "Textures\\UI\\rock_grey",
            "Textures\\UI\\Rock32x32\\rock_blue32x32",
            "Textures\\UI\\Rock32x32\\rock_cyan32x32",
            "Textures\\UI\\Rock32x32\\rock_green32x32",
            "Textures\\UI\\Rock32x32\\rock_orange32x32",
            "Textures\\UI\\Rock32x32\\rock_purple32x32",
            "Textures\\UI\\Rock32x32\\rock_red32x32",
            "Textures\\UI\\Rock32x32\\rock_yellow32x32",
            "Textures\\UI\\Rock32x32\\rock_grey32x32",
            "Textures\\UI\\stone",
            "Textures\\UI\\black",
            "Textures\\UI\\floor",
            "Textures\\UI\\rockthrower",
            "Textures\\UI\\extralife",
            "Textures\\UI\\save",
            "Textures\\UI\\bracket"
        };
        
        /// <summary>
        /// Player2 always gets the opposite colour to Player1. For example, PlayerSelected 0 gives
        /// Player1 → PlayerRed and Player2 → PlayerBlue, and any other value swaps them. Values
        /// outside the switch pass through unchanged.
        /// </summary>
        public static string GetTexture(CaveInTexture eTex)
        {
            switch (eTex)
            {
                case CaveInTexture.Player1:         eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerRed : CaveInTexture.PlayerBlue; break;
                case CaveInTexture.Player2:         eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerBlue : CaveInTexture.PlayerRed; break;
                case CaveInTexture.Player1Anim:     eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerRedAnim : CaveInTexture.PlayerBlueAnim; break;
                case CaveInTexture.Player2Anim:     eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerBlueAnim : CaveInTexture.PlayerRedAnim; break;
                case CaveInTexture.Player1Big:      eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerRedBig : CaveInTexture.PlayerBlueBig; break;
                case CaveInTexture.Player2Big:      eTex = (CaveInGame.GameData.PlayerSelected == 0) ? CaveInTexture.PlayerBlueBig : CaveInTexture.PlayerRedBig; break;
                default:                            break;
            }
            // The array holds 34 entries, so after remapping the enum value must lie in 0–33, or
            // this indexing throws IndexOutOfRangeException.
            return textureNames[(int)eTex];
        }

        /// <summary>
        /// The asset name is MediaPath plus the resolved path. ContentManager caches loads by asset
        /// name, so repeated calls return the same texture instance.
        /// </summary>
        public static Texture2D LoadTexture(CaveInTexture eTex)
        {
            return CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + CaveInTextureSet.GetTexture(eTex));
        }

        /// <summary>
        /// The name is relative to the Textures folder. For example, "UI\\black" loads MediaPath +
        /// "Textures\\UI\\black".
        /// </summary>
        public static Texture2D LoadTexture(string textureName)
        {
            return CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\" + textureName);
        }
    }
}
