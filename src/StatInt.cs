/*
 * Holds an int and records the lowest and highest values assigned to it. For example, assigning 5
 * then 3 gives Min 3 and Max 5. Before any assignment, Min reads 99999999 and Max reads -99999999.
 */
using System;
using System.Linq;

namespace CaveIn
{
    class StatInt
    {
        public StatInt()
        {}


        public int Value
        {
            get { return m_Value; }
            set
            {
                m_Min = Math.Min(value, m_Min);
                m_Max = Math.Max(value, m_Max);
                m_Value = value;
            }
        }

        public int Min
        {
            get { return m_Min; }
        }
        public int Max
        {
            get { return m_Max; }
        }

        private int m_Value = 0;
        private int m_Min = 99999999;
        private int m_Max = -99999999;
    }
}
