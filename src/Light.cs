/*
 * An entity that holds a light colour, an ambient colour, a radius and a priority. Light also
 * keeps a static list of the lights in the world. A light joins that list in OnAddToWorld, after
 * which the list is re-sorted by descending priority. It leaves the list in OnRemoveFromWorld,
 * which keeps the order, so Lights[0] is the highest-priority light. Each Update notifies the
 * registered observers, which lets other entities such as the clock adjust the ambient colour.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Light : Entity
    {
        public Light(EntityDesc entityDesc)
            : base(entityDesc)
        {
            int r = entityDesc.iParam1;
            int g = entityDesc.iParam2;
            int b = entityDesc.iParam3;

            // Only the low byte of each parameter is kept, e.g. 300 becomes 44; iParam4 is not
            // used.
            m_LightColor = new Color((byte)r, (byte)g, (byte)b);
        }

        public void AddObserver(LightObserver observer)
        {
            m_Observers.Add(observer);
        }

        public void RemoveObserver(LightObserver observer)
        {
            m_Observers.Remove(observer);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);

            // Observers are walked with a List enumerator, so adding or removing one inside
            // OnUpdate throws InvalidOperationException.
            foreach (LightObserver o in m_Observers)
                o.OnUpdate(this);

            // Track elapsed time
            fElapsed += (float)(elapsedTime.TotalSeconds);
        }

        public override void Render(EntityRenderer renderer)
        {
            // The light indicator is drawn only when RenderFlare is set and the radius is
            // positive.
            if (RenderFlare)
            {
                if (m_fRadius > 0)
                    renderer.Indicators.Render(IndicatorType.Light, Transform.Position);
            }
        }

        public Color AmbientColor { get { return m_AmbientColor; } set { m_AmbientColor = value; } }
        public Color Color { get { return m_LightColor; } set { m_LightColor = value; } }
        public float Radius { get { return m_fRadius; } set { m_fRadius = value; } }
        public int Priority { get { return m_iPriority; } set { m_iPriority = value; } }

        /// <summary>
        /// The comparison is reversed, so priority 5 sorts before priority 2.
        /// </summary>
        public int SortLightByPriority(Light l1, Light l2)
        {
            if (l1.Priority < l2.Priority)
                return 1;
            else if (l1.Priority > l2.Priority)
                return -1;
            else
                return 0;
        }

        public override void OnAddToWorld()
        {
            Lights.Add(this);
            // List.Sort is not stable, so lights of equal priority may change order on every add.
            Lights.Sort(SortLightByPriority);

            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            Lights.Remove(this);
            base.OnRemoveFromWorld();
        }

        public static List<Light> Lights { get { return s_LightList; } }

        public bool RenderFlare;

        // Member variables
        Color m_AmbientColor = new Color(255, 255, 255, 255);
        Color m_LightColor = new Color(255, 255, 255, 255);
        float m_fRadius = 500;
        // For sorting of lights by importance
        int m_iPriority = 0;

        /// <summary>
        /// The list is static, so it is shared by every Light and persists as long as lights are
        /// not removed.
        /// </summary>
        static List<Light> s_LightList = new List<Light>();

        List<LightObserver> m_Observers = new List<LightObserver>();

        float fElapsed = 0;
        public class LightObserver
        {
            public virtual void OnUpdate(Light l) { }
        }
    }
}
