/*
 * Holds a float and records the lowest and highest values ever assigned to it. Min and Max start
 * at ±1e8, so the first assignment sets both, and the initial Value of 0 is never counted.
 */
using System;
using System.Linq;

namespace CaveIn
{
    class StatFloat
    {
        public StatFloat()
        { }


        public float Value
        {
            get { return m_Value; }
            set
            {
                m_Min = Math.Min(value, m_Min);
                m_Max = Math.Max(value, m_Max);
                m_Value = value;
            }
        }

        public float Min
        {
            get { return m_Min; }
        }
        public float Max
        {
            get { return m_Max; }
        }

        private float m_Value = 0;
        private float m_Min = 100000000.0f;
        private float m_Max = -100000000.0f;
    }
}
