/*
 * Holds one batch of particles that share a texture, blend mode and alignment. The texture loads
 * from the media path plus the given name, and the particle list is pre-sized to the sprite limit.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
public class ParticleGroup
{
    #region Public Members
    public int                      m_nFirstVertex;
    public int                      m_nSprites;
    public Texture2D                m_Texture;
    public bool                     m_bAdditive;
    public ParticleAlignment        m_Alignment;
    public List<Particle>           m_Particles;
    #endregion

    public ParticleGroup( string szName, int maxSprites, bool bAdditive, ParticleAlignment alignment )
    {
        m_Texture = CaveInGame.ContentManager.Load<Texture2D>( CaveInGame.Settings.MediaPath + szName );
        m_Particles = new List<Particle>( maxSprites );
        m_bAdditive = bAdditive;
        m_Alignment = alignment;
    }
};
}
