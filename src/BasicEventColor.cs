/*
 * Defines typed event payloads: float, int, chained two- and three-int variants, colour, colour
 * plus direction, and entity plus optional floats. Each one hands its name to the Event base and
 * exposes read-only values fixed at construction. The int and colour families add fields by
 * subclassing, so a listener that casts to the base type still reads the earlier parameters. When
 * no position is given, it is Vector3.Zero. Elsewhere, BasicEventInt carries the player number of
 * a "PlayerDeath" event, and BasicEventColor carries the colour and position of a "RockCrumble"
 * event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
    // Triggers a Float event
    public class BasicEventFloat : Event
    {
        float m_param;
        Vector3 m_pos;
        public BasicEventFloat(string strEventName, float Param)
            : base(strEventName)
		{
            m_pos = Vector3.Zero;
            m_param = Param;
		}
        public BasicEventFloat(string strEventName, Vector3 pos,  float Param)
            : base(strEventName)
        {
            m_pos = pos;
            m_param = Param;
        }

        public float Param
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
    // Triggers an int event
    public class BasicEventInt : Event
    {
        /// <summary>
        /// Set only by the constructors; both overloads require it, so there is no default value.
        /// </summary>
        int m_param;
        Vector3 m_pos;
        public BasicEventInt(string strEventName, int Param)
            : base(strEventName)
		{
            m_pos = Vector3.Zero;
            m_param = Param;
		}
        public BasicEventInt(string strEventName, Vector3 pos,  int Param)
            : base(strEventName)
        {
            m_pos = pos;
            m_param = Param;
        }

        public int Param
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

     // Triggers an int event
    public  class BasicEventInt2:BasicEventInt
    {
        int m_param2;
        /// <summary>
        /// Chains through BasicEventInt, so a handler that casts a BasicEventInt2 to BasicEventInt
        /// still gets Param and Position, and only Param2 is new here.
        /// </summary>
        public BasicEventInt2(string strEventName, int Param, int Param2)
            : base(strEventName, Param)
		{
            m_param2 = Param2;
		}
        public BasicEventInt2(string strEventName, Vector3 pos,  int Param, int Param2)
            : base(strEventName, pos, Param)
        {
            m_param2 = Param2;
        }
        public int Param2
        {
            get
            {
                return m_param2;
            }
        }
    }
     // Triggers an int event
    public class BasicEventInt3 : BasicEventInt2
    {
        /// <summary>
        /// Extends the chain once more: Param comes from BasicEventInt, Param2 from BasicEventInt2,
        /// and Param3 is stored here, so one event carries three ints.
        /// </summary>
        int m_param3;
        public BasicEventInt3(string strEventName, int Param, int Param2, int Param3)
            : base(strEventName, Param, Param2)
		{
            m_param3 = Param3;
		}
        public BasicEventInt3(string strEventName, Vector3 pos, int Param, int Param2, int Param3)
            : base(strEventName, pos, Param, Param2)
        {
            m_param3 = Param3;
        }
        public int Param3
        {
            get
            {
                return m_param3;
            }
        }

    }
    // Triggers a Color event
    public class BasicEventColor : Event
    {
        Color m_param;
        Vector3 m_pos;
        /// <summary>
        /// Without a position the event reports Vector3.Zero, the same default the other payload
        /// types use.
        /// </summary>
        public BasicEventColor(string strEventName, Color Param)
            : base(strEventName)
		{
            m_pos = Vector3.Zero;
            m_param = Param;
		}
        public BasicEventColor(string strEventName, Vector3 pos,  Color Param)
            : base(strEventName)
        {
            m_pos = pos;
            m_param = Param;
        }

        public Color Param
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

    // basic color event w/ vector 3 fill.
    public class BasicEventColorDir : BasicEventColor
    {
        /// <summary>
        /// The direction is stored separately from the position, so the event can describe both
        /// where something happens and which way it points.
        /// </summary>
        Vector3 m_dir;
        public BasicEventColorDir(string strEventName, Color Param, Vector3 dir)
            : base(strEventName, Param)
        {
            m_dir = dir;
        }
        public BasicEventColorDir(string strEventName, Vector3 pos, Color Param, Vector3 dir)
            : base(strEventName, pos, Param)
        {
            m_dir = dir;
        }
        public Vector3 Dir
        {
            get
            {
                return m_dir;
            }
        }

    }

    // An event that takes an entity, and optionally, 2 float params
    public class BasicEventEntity : BasicEvent
    {
        /// <summary>
        /// Derives from BasicEvent, so it also has the string Param and a Position, and Position is
        /// always Vector3.Zero because no constructor here passes one down.
        /// </summary>
        Entity entity;
        float f1;
        float f2;

        /// <summary>
        /// f1 and f2 stay at their default of 0 and the string Param is empty, so a listener gets
        /// zeros when it reads fParam1 or fParam2 from an event built this way.
        /// </summary>
        public BasicEventEntity(string strEventName,  Entity e)
            : base(strEventName, "")
        {
            entity = e;
        }
        /// <summary>
        /// Passes an empty string as the string Param; only the two floats and the entity carry
        /// data.
        /// </summary>
        public BasicEventEntity(string strEventName, Entity e, float fParam1, float fParam2)
            : base(strEventName, "")
        {
            f1 = fParam1;
            f2 = fParam2;
            entity = e;
        }
        /// <summary>
        /// The two float parameters stay 0 in this overload; only the string and the entity are
        /// set.
        /// </summary>
        public BasicEventEntity(string strEventName, Entity e, string Param)
            : base(strEventName, Param)
        {
            entity = e;
        }

        public Entity Entity
        {
            get
            {
                return entity;
            }
        }
        public float fParam1
        {
            get
            {
                return f1;
            }
        }
        public float fParam2
        {
            get
            {
                return f2;
            }
        }
    }
}
