/*
 * Defines the per-vertex data for cave geometry: position, normal, tangent, binormal, texture
 * coordinate and diffuse color. It also holds the element table and stride that describe this
 * layout to the XNA graphics device.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace CaveIn
{
    [Serializable]
    public struct CaveVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Tangent;
        public Vector3 Binormal;
        public Vector2 TextureCoordinate;

        public Color DiffuseColor;

        public CaveVertex(Vector3 position, Vector3 normal, Vector3 tangent, Vector3 binormal, Vector2 textureCoordinate, Color c)

        
        {
            Normal = normal;

            Position = position;
            TextureCoordinate = textureCoordinate;
            DiffuseColor = c;
            Tangent = tangent;
            Binormal = binormal;
        }

        /// <summary>
        /// The offsets follow the field sizes: four Vector3s of 12 bytes each sit at 0, 12, 24 and
        /// 36, a Vector2 of 8 bytes at 48, and a 4-byte Color at 56.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
            new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
            new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(56, VertexElementFormat.Color, VertexElementUsage.Color, 0)
        };

        /// <summary>
        /// This must equal the sum of the element sizes (56 + 4). Adding or reordering fields means
        /// updating this value and the table together.
        /// </summary>
        public static int SizeInBytes = 60;
    }
}
