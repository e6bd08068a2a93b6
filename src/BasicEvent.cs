/*
 * Carries a named event with a string payload and an optional world position to listeners. The
 * name goes to the Event base, and the position reads as Vector3.Zero when the constructor without
 * a position is used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
    public class BasicEvent : Event
    {
        string m_param;
        Vector3 m_pos;
        /// <summary>
        /// Events raised without a location report the origin, so a listener cannot tell "no
        /// position" apart from a real position at zero.
        /// </summary>
        public BasicEvent(string strEventName, string Param)
            : base(strEventName)
		{
            m_pos = Vector3.Zero;
            m_param = Param;
		}
        public BasicEvent(string strEventName, Vector3 pos,  string Param)
            : base(strEventName)
        {
            m_pos = pos;
            m_param = Param;
        }

        public string Param
        {
            get
            {
                return m_param;
            }
        }
        public Vector3 Position
        {
            get
            {
                return m_pos;
            }
        }

    }
}
