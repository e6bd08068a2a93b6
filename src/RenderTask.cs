/*
 * Bundles data for rendering. RenderDesc pairs a model and its textures with a technique name, and
 * RenderTask pairs an entity description with its transform and bone matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
    public struct RenderDesc
    {
        public Microsoft.Xna.Framework.Graphics.Model     model;
        public Microsoft.Xna.Framework.Graphics.Texture2D tex;
        public Microsoft.Xna.Framework.Graphics.Texture2D texNormal;
        public String                                     renderTech;
    }


    public struct RenderTask
    {
        public EntityDesc desc;
        public Matrix transform;
        /// <summary>
        /// An array reference, so copies of the struct share the same bone matrices.
        /// </summary>
        public Matrix[] bones;
    }
}
