/*
 * Position, rotation and scale with a lazily built world matrix and inverse. Every mutator sets
 * both dirty bits, and the Matrix and InvMatrix getters rebuild only what is flagged. The inverse
 * rebuild reads Matrix, so a stale matrix is refreshed first. Pre and Post variants combine
 * another transform or rotation on either side of the stored one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
public class Transform
{
    /// <summary>
    /// Bit 1 flags the matrix and bit 2 the inverse; 3 flags both.
    /// </summary>
    const uint          Dirty_All = 3;
    const uint          Dirty_Matrix = 1;
    const uint          Dirty_InvMatrix = 2;

    protected Matrix    m_matrix = Matrix.Identity;
    protected Matrix    m_matrixInverse = Matrix.Identity;

    protected Quaternion  m_quaternion = Quaternion.Identity;
    protected Vector3   m_position = Vector3.Zero;
    protected Vector3   m_vScale = Vector3.One;

    protected uint      m_dirtyFlags = Dirty_All;

    public Transform()
    {
    }
    ~Transform()
    {
    }
    public Quaternion  Rotation
    {
        get
        {
            return m_quaternion;
        }
        set
        {
            m_quaternion = value;
            m_dirtyFlags |= Dirty_All;
        }
    }
    public Vector3 Position
    {
        get
        {
            return m_position;
        }
        set
        {
            m_position = value;
            m_dirtyFlags |= Dirty_All;
        }
    }
    public Vector3 Scale
    {
        get
        {
            return m_vScale;
        }
        set
        {
            m_vScale = value;
            m_dirtyFlags |= Dirty_All;
        }
    }
    public Matrix Matrix
    {
        get
        {
            if ( 0 != ( m_dirtyFlags & Dirty_Matrix ) )
            {
                UpdateMatrix();
            }
            return m_matrix;
        }
    }
    public Matrix InvMatrix
    {
        get
        {
            if ( 0 != ( m_dirtyFlags & Dirty_InvMatrix ) )
            {
                UpdateMatrixInverse();
            }

            return m_matrixInverse;
        }
    }
    public void UpdateMatrix()
    {
        if ( 0 != ( m_dirtyFlags & Dirty_Matrix ) )
        {
            // Scale, then rotation, then translation under XNA's row-vector convention, so a point
            // is scaled and rotated about the local origin before moving to Position.
            m_matrix = Matrix.CreateScale( Scale )
                * Matrix.CreateFromQuaternion( Rotation )
                * Matrix.CreateTranslation( Position );
            m_dirtyFlags &= ~Dirty_Matrix;
        }
    }
    public void UpdateMatrixInverse()
    {
        if ( 0 != ( m_dirtyFlags & Dirty_InvMatrix ) )
        {
            // Goes through the Matrix getter, so a dirty matrix is rebuilt before it is inverted.
            m_matrixInverse = Matrix.Invert( this.Matrix );
            m_dirtyFlags &= ~Dirty_InvMatrix;
        }
    }
    public Transform PreTransform( Transform lhs )
    {
        // Position becomes lhs's position as seen through this transform's current matrix, lhs's
        // rotation is multiplied on the left, and scales multiply per component.
        m_position = TransformPoint( lhs.Position );
        m_quaternion = Quaternion.Multiply( lhs.Rotation, m_quaternion );
        m_vScale *= lhs.Scale;
        m_dirtyFlags |= Dirty_All;
        return this;
    }
    public Transform PostTransform( Transform lhs )
    {
        // Mirror of PreTransform: this position goes through lhs's matrix, and lhs's rotation is
        // multiplied on the right.
        m_position = lhs.TransformPoint( Position );
        m_quaternion = Quaternion.Multiply( m_quaternion, lhs.Rotation );
        m_vScale *= lhs.Scale;
        m_dirtyFlags |= Dirty_All;
        return this;
    }
    public Vector3 TransformPoint( Vector3 vIn )
    {
        return Vector3.Transform( vIn, this.Matrix );
    }
    public Vector3 InverseTransformPoint( Vector3 vIn )
    {
        return Vector3.Transform( vIn, this.InvMatrix );
    }
    public void Translate( Vector3 v )
    {
        m_position += v;
        m_dirtyFlags |= Dirty_All;
    }
    public void Rotate( Quaternion rot )
    {
        // Rotate multiplies the new rotation on the right of the stored quaternion, and PreRotate
        // on the left.
        m_quaternion = Quaternion.Multiply( m_quaternion, rot );
        m_dirtyFlags |= Dirty_All;
    }
    public void Rotate( float fPitch, float fYaw, float fRoll )
    {
        // Euler angles are combined as the product of the X, then Y, then Z rotation matrices
        // before conversion to a quaternion.
        Quaternion      rot = Quaternion.CreateFromRotationMatrix(
            Matrix.CreateRotationX( fPitch ) *
            Matrix.CreateRotationY( fYaw ) *
            Matrix.CreateRotationZ( fRoll ) );
        Rotate( rot );
    }
    public void Rotate( Vector3 euler )
    {
        Rotate( euler.X, euler.Y, euler.Z );
    }
    public void PreRotate( Quaternion rot )
    {
        m_quaternion = Quaternion.Multiply( rot, m_quaternion );
        m_dirtyFlags |= Dirty_All;
    }
    public void PreRotate( float fPitch, float fYaw, float fRoll )
    {
        Quaternion      rot = Quaternion.CreateFromRotationMatrix(
                Matrix.CreateRotationX( fPitch ) *
                Matrix.CreateRotationY( fYaw ) *
                Matrix.CreateRotationZ( fRoll ) );
        PreRotate( rot );
    }
    public void PreRotate( Vector3 euler )
    {
        PreRotate( euler.X, euler.Y, euler.Z );
    }
};
}
