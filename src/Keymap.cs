/*
 * Binds each GamePadKeys value to one keyboard key. Add replaces any earlier binding with a
 * single-key list, so only the most recent key per button is kept. Get returns that key and throws
 * KeyNotFoundException for an unbound button.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    class Keymap
    {
        private Dictionary<GamePadKeys, List<Keys>> bindings;

        public Keymap()
        {
            bindings = new Dictionary<GamePadKeys, List<Keys>>();
        }

        public void Add(GamePadKeys gk, Keys k)
        {
            List<Keys> keys = new List<Keys>();
            keys.Add(k);
            if (bindings.ContainsKey(gk))
            {
                bindings.Remove(gk);
                bindings.Add(gk, keys);
            }
            else
            {
                bindings.Add(gk, keys);
            }
        }

        public Keys Get(GamePadKeys gk)
        {
            return bindings[gk][0];
        }
    }
}
