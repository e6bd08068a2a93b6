/*
 * Holds one entity's type, its grid position (x, z) and height y, plus four general numeric
 * parameters, all stored as doubles. The i- and f-prefixed properties are int and float views that
 * read and write those same fields, so setting iParam1 changes what fParam1 and param1 return.
 */
namespace CaveIn
{

    public class EntityDesc
    {
        public EntityType type;
        public int x, z;
        public double y;
        public double param1; // generalized parameter field 1
        public double param2; // generalized parameter field 2
        public double param3;
        public double param4;

        /// <summary>
        /// Reading truncates toward zero, so a y of 3.9 reads as 3 and -2.7 reads as -2.
        /// </summary>
        public int iY
        {
            get { return (int)y; }
            set { y = (float)value; }
        }

        public float fY
        {
            get { return (float)y; }
            set { y = value; }
        }

        /// <summary>
        /// The same truncating read applies to all four iParam properties, so a param1 of 5.99
        /// reads back as 5.
        /// </summary>
        public int iParam1
        {
            get { return (int)param1; }
            set { param1 = (float)value; }
        }

        public int iParam2
        {
            get { return (int)param2; }
            set { param2 = (float)value; }
        }

        public int iParam3
        {
            get { return (int)param3; }
            set { param3 = (float)value; }
        }

        public int iParam4
        {
            get { return (int)param4; }
            set { param4 = (float)value; }
        }

        public float fParam1
        {
            get { return (float)param1; }
            set { param1 = value; }
        }

        public float fParam2
        {
            get { return (float)param2; }
            set { param2 = value; }
        }

        public float fParam3
        {
            get { return (float)param3; }
            set { param3 = value; }
        }

        public float fParam4
        {
            get { return (float)param4; }
            set { param4 = value; }
        }
    }
}
