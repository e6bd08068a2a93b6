/*
 * Models one particle that moves at constant velocity and blends from a start colour to an end
 * colour over its life. SetParticle resets all state, so a dead particle can be reused. Update
 * advances age and position until age reaches life.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace CaveIn
{
    public class Particle
    {
        float m_fAge;
        float m_fLife;
        Vector3 m_Position;
        Vector4 m_cColorStart;
        Vector4 m_cColorEnd;
        float m_fScale;
        Vector3 m_Velocity;

        public Vector3 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
        public float Life
        {
            get { return m_fLife; }
        }
        public float Scale
        {
            get { return m_fScale; }
        }
        public Vector4 Color
        {
            // Blended by CurrentAge, which Update keeps within 0 to 1. For example, at age 1 with
            // life 4, the colour is a quarter of the way to the end colour.
            get { return Vector4.Lerp(m_cColorStart, m_cColorEnd, CurrentAge); }
        }
        public Vector4 Color1
        {
            get { return m_cColorStart; }
        }
        public Vector4 Color2
        {
            get { return m_cColorEnd; }
        }
        public Vector3 Velocity
        {
            get { return m_Velocity; }
        }

        public float CurrentAge
        {
            get { return m_fAge / m_fLife; }
        }

        /// <summary>
        /// A life of zero or less makes the particle dead at once, so Update never moves it.
        /// </summary>
        public bool IsDead
        {
            get { return m_fAge >= m_fLife; }
        }



        public Particle(Vector3 pos, float scale, float life, Vector4 color, Vector3 velocity)
        {
            SetParticle(pos, scale, life, color, color, velocity);
        }

        public Particle(Vector3 pos, float scale, float life, Vector4 color1, Vector4 color2, Vector3 velocity)
        {
            SetParticle(pos, scale, life, color1, color2, velocity);
        }

        /// <summary>
        /// Passes the same colour as start and end, so Color stays constant.
        /// </summary>
        public void SetParticle(Vector3 pos, float scale, float life, Vector4 color, Vector3 velocity)
        {
            SetParticle(pos, scale, life, color, color, velocity);
        }

        public void SetParticle(Vector3 pos, float scale, float life, Vector4 color1, Vector4 color2, Vector3 velocity)
        {
            m_Position = pos;
            m_fScale = scale;
            m_fAge = 0.0f;
            m_fLife = life;
            m_cColorStart = color1;
            m_cColorEnd = color2;
            m_Velocity = velocity;
        }

        public void Update(float elapsedTime)
        {
            if (!IsDead)
            {
                m_fAge += elapsedTime;
                // Age is clamped so that CurrentAge stops at exactly 1 and Color at the end
                // colour.
                if (m_fAge > m_fLife)
                    m_fAge = m_fLife;

                // Position moves by velocity times the step; for example, a velocity of (10, 0, 0)
                // over 0.5 s moves 5 units along x.
                m_Position += m_Velocity * elapsedTime;
            }
        }




    }
}
