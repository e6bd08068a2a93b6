/*
 * Holds a perspective camera whose view and projection matrices are built lazily from its
 * settings. Setting LookAt or ViewPosition raises bDirty, and the next read of View or InverseView
 * rebuilds both matrices together so they stay in step. Setting FOV, AspectRatio, NearPlane or
 * FarPlane raises bDirtyProj, which Projection checks before returning. The constructor assigns
 * its arguments through those setters, so a fresh camera builds its projection on first read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
    /// <summary>
    /// We need a camera to see the world. Duh.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Projection matrix used for rendering.
        /// </summary>
        public Matrix Projection
        {
            get
            {
                if (bDirtyProj)
                {
                    // XNA's CreatePerspectiveFieldOfView takes fov in radians and throws
                    // ArgumentOutOfRangeException unless fov is between 0 and π, nearPlane is
                    // positive and nearPlane is less than farPlane, so bad values surface here on
                    // read rather than in the setters.
                    m4Projection = Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearPlane, farPlane);
                }
                return m4Projection;
            }
        }

        /// <summary>
        /// View matrix (The view from where the camera looks to where it is looking)
        /// </summary>
        public Matrix View
        {
            get
            {
                if (bDirty)
                {
                    // Both matrices are rebuilt under the one shared flag, and InverseView does
                    // the same. Whichever getter runs first leaves the other up to date;
                    // rebuilding only one here would let the other return a stale matrix once the
                    // flag is cleared.
                    bDirty = false;
                    // Vector3.Up is the fixed up direction, so the view degenerates if the
                    // position equals LookAt or the line of sight is vertical.
                    m4View = Matrix.CreateLookAt(v3CameraPosition, v3CameraLookAt, Vector3.Up);
                    m4InvView = Matrix.Invert(m4View);
                }
                return m4View;
            }
        }

        /// <summary>
        /// Inverse view matrix needed for the world position reconstruction.
        /// </summary>
        public Matrix InverseView
        {
            get
            {
                if (bDirty)
                {
                    bDirty = false;
                    m4View = Matrix.CreateLookAt(v3CameraPosition, v3CameraLookAt, Vector3.Up);
                    m4InvView = Matrix.Invert(m4View);
                }
                return m4InvView;
            }
        }

        /// <summary>
        /// Where the camera is looking at.
        /// </summary>
        public Vector3 LookAt
        {
            get { return v3CameraLookAt; }
            set
            {
                v3CameraLookAt = value;
                bDirty = true;
            }
        }

        /// <summary>
        /// Where the camera is.
        /// </summary>
        public Vector3 ViewPosition
        {
            get { return v3CameraPosition; }
            set
            {
                v3CameraPosition = value;
                bDirty = true;
            }
        }

        // Default camera position and focus point
        private Vector3 v3CameraPosition = new Vector3(300, 150, 650);
        private Vector3 v3CameraLookAt = new Vector3(0, 0, 0);

        public Vector3 ViewPositionMin {
            get {
                return v3CameraPositionMin;
            }
            set {
                v3CameraPositionMin = value;
                bDirty = true;
            }
        }
        public Vector3 ViewPositionMax {
            get {
                return v3CameraPositionMax;
            }
            set {
                v3CameraPositionMax = value;
                bDirty = true;
            }
        }

        public Vector3 LookAtMin {
            get {
                return v3LookMin;
            }
            set {
                v3LookMin = value;
                bDirty = true;
            }
        }

        public Vector3 LookAtMax {
            get {
                return v3LookMax;
            }
            set {
                v3LookMax = value;
                bDirty = true;
            }
        }

        private Vector3 v3CameraPositionMin = new Vector3(-1000.0f, -1000.0f, -1000.0f);
        private Vector3 v3CameraPositionMax = new Vector3( 1000.0f,  1000.0f,  1000.0f);
        private Vector3 v3LookMin = new Vector3(-1000.0f, -1000.0f, -1000.0f);
        private Vector3 v3LookMax = new Vector3( 1000.0f,  1000.0f,  1000.0f);

        public float FOV
        {
            get { return fov; }
            set
            {
                fov = value;
                bDirtyProj = true;
            }
        }
        public float AspectRatio
        {
            get { return aspectRatio; }
            set
            {
                aspectRatio = value;
                bDirtyProj = true;
            }
        }
        public float NearPlane
        {
            get { return nearPlane; }
            set
            {
                nearPlane = value;
                bDirtyProj = true;
            }
        }
        public float FarPlane
        {
            get { return farPlane; }
            set
            {
                farPlane = value;
                bDirtyProj = true;
            }
        }

        public Camera(float fov, float aspectRatio, float nearPlane, float farPlane)
        {
            // Field initializers run before this body, so going through the setters both stores
            // each value and raises bDirtyProj, which starts false.
            FOV = fov;
            AspectRatio = aspectRatio;
            NearPlane = nearPlane;
            FarPlane = farPlane;
        }

        Matrix m4Projection;
        Matrix m4View;
        Matrix m4InvView;
        float fov;
        float aspectRatio;
        float nearPlane;
        float farPlane;
        /// <summary>
        /// Starts true so the first View or InverseView read builds from the default position (300,
        /// 150, 650) and focus (0, 0, 0) without any setter being called.
        /// </summary>
        bool bDirty = true;
        bool bDirtyProj;
    }
} // Namespace CaveIn
