/*
 * Edits XNA vertex data on the CPU by copying a buffer into an array, changing floats or bytes in
 * it, and writing the array back. An instance holds one model and scales the position of each
 * vertex in each mesh part in place. The static helpers move vertex data from one vertex
 * declaration to another by matching elements on usage, usage index and format, and they find an
 * element's byte size or byte offset within a stream. CalculateTangents builds on them: when a
 * requested tangent or binormal slot is missing, it widens the declaration and converts the buffer
 * first. It then derives both vectors from each indexed triangle's positions and texture
 * coordinates and writes them into the vertex bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    /// <summary>
    /// Used to access a vertex's property + other utilities
    /// </summary>
    public class MeshHelper
    {
        /// <summary>
        /// The model whose mesh vertex buffers UniscaleModel rewrites in place; it is set only by
        /// the constructor.
        /// </summary>
        private Model m_Model;

        /// <summary>
        /// Instantiate the model
        /// </summary>
        /// <param name="model">Model instance</param>
        public MeshHelper(Model model)
        {
            // Keeps the reference to the model rather than a copy, so scaling changes the caller's
            // model and its GPU buffers.
            m_Model = model;
        }

        ~MeshHelper()
        {
        }

        /// <summary>
        /// Uniform scale the model
        /// </summary>
        public void UniscaleModel(float fScale)
        {
            // Each mesh is processed on its own: one read of its vertex buffer, edits for each of
            // its parts, then one write back.
            foreach (ModelMesh mesh in m_Model.Meshes)
            {
                VertexBuffer vb = mesh.VertexBuffer;
                // The buffer is read as 4-byte floats, so the array length is the byte size
                // divided by four; a 960-byte buffer gives 240 floats.
                float[] vd = new float[vb.SizeInBytes >> 2];
                vb.GetData<float>(vd);

                foreach (ModelMeshPart mmp in mesh.MeshParts)
                {
                    // StreamOffset, VertexStride and element offsets are all in bytes; they are
                    // turned into a float index only at the end.
                    int iStreamOffset = mmp.StreamOffset;
                    int iPosStride = mmp.VertexStride;
                    // If the part has no Position element these stay at -1 and 0, so the scaling
                    // loop below has no components to touch for that part.
                    int iPosOffset = -1;
                    int PositionSize = 0;

                    // Only the first Position element counts; its format fixes how many
                    // consecutive floats hold the position.
                    foreach (VertexElement ve in mmp.VertexDeclaration.GetVertexElements())
                        if (ve.VertexElementUsage == VertexElementUsage.Position)
                        {
                            iPosOffset = ve.Offset;
                            if (ve.VertexElementFormat == VertexElementFormat.Vector2)    //64 bit position precision.
                                PositionSize = 2;
                            if (ve.VertexElementFormat == VertexElementFormat.Vector3)    //96 bit position precision.
                                PositionSize = 3;
                            if (ve.VertexElementFormat == VertexElementFormat.Vector4)    //128 bit position precision.
                            {
                                PositionSize = 4;
                            }
                            // Ends the search at the first Position element, so any later position
                            // element is left unscaled.
                            break;
                        }

                    int j = 0;
                    for (int i = 0; i < mmp.NumVertices; i++)
                    {
                        // Example: stream offset 0, stride 32, position offset 0 and vertex 3 give
                        // (0 + 96 + 0) >> 2 = 24, so floats 24, 25 and 26 are scaled for a Vector3
                        // position.
                        j = ((iStreamOffset + (iPosStride * i)) + iPosOffset) >> 2;    // divide by four because sizeof(float)=4
                        for (int k = 0; k < PositionSize; k++)
                        {
                            vd[j + k] *= fScale;
                        }
                    }

                }
                // Written once per mesh, after all its parts, because the parts edit the same
                // array read from the mesh's shared buffer.
                vb.SetData<float>(vd);
            }
        }

        /// <summary>
        /// update a mesh's vertex buffer to match a new declaration... no data is preserved that does not match both
        /// declarations (ie. tex coords in stream 1 that weren't in stream 0 before).
        /// </summary>
        public static void ConvertVB(ref VertexBuffer vb, VertexDeclaration fromDecl, VertexDeclaration toDecl)
        {
            // Uses stream 0 on both sides and replaces the caller's buffer variable with the
            // converted one.
            ConvertVB(ref vb, fromDecl, 0, toDecl, 0);
        }
        /// <summary>
        /// update a mesh's vertex buffer to match a new declaration... no data is preserved that does not match both
        /// declarations (ie. tex coords in stream 1 that weren't in stream 0 before).
        /// </summary>
        public static void ConvertVB(ref VertexBuffer vb, VertexDeclaration fromDecl, int fromStreamIndex, VertexDeclaration toDecl, int toStreamIndex)
        {
            // Replaces the caller's variable with the new buffer built by the value-returning
            // overload; the old buffer object is not reused.
            vb = ConvertVB(vb, fromDecl, fromStreamIndex, toDecl, toStreamIndex);
        }

        /// <summary>
        /// Returns a converted buffer for stream 0 on both sides and leaves the caller's variable
        /// pointing at the input buffer.
        /// </summary>
        public static VertexBuffer ConvertVB(VertexBuffer vb, VertexDeclaration fromDecl, VertexDeclaration toDecl)
        {
            return ConvertVB(vb, fromDecl, 0, toDecl, 0);
        }

        /// <summary>
        /// update a mesh's vertex buffer to match a new declaration... no data is preserved that does not match both
        /// declarations (ie. tex coords in stream 1 that weren't in stream 0 before).
        /// </summary>
        public static VertexBuffer ConvertVB(VertexBuffer vb, VertexDeclaration fromDecl, int fromStreamIndex, VertexDeclaration toDecl, int toStreamIndex)
        {
            //pull out the old vertex buffer
            byte[] oldVertexData = new byte[vb.SizeInBytes];

            // Copies the whole GPU buffer into a byte array so single elements can be moved byte
            // by byte.
            vb.GetData(oldVertexData);

            //Compute strides
            int vertexCount = vb.SizeInBytes / fromDecl.GetVertexStrideSize(fromStreamIndex);

            // Index i of this list matches element i of fromDecl and holds the index of its
            // partner in toDecl, or -1 when there is none.
            List<int> fromIndexToToIndex = new List<int>();
            for (int i = 0; i < fromDecl.GetVertexElements().Length; i++)
            {
                VertexElement element = fromDecl.GetVertexElements()[i];

                // The flag is needed because j outlives the loop: after a full pass with no match
                // it equals the element count, which is not a valid index.
                bool hadCorrespondingElement = false;
                int j = 0;
                for (j = 0; j < toDecl.GetVertexElements().Length; j++)
                {
                    VertexElement otherElement = toDecl.GetVertexElements()[j];

                    // Only elements of the target stream can receive data; elements of other
                    // streams in toDecl are passed over.
                    if (otherElement.Stream != toStreamIndex)
                        continue;

                    // Usage, usage index and format must all agree; equal formats mean equal byte
                    // sizes, so the raw bytes can be copied without conversion.
                    if (element.VertexElementUsage == otherElement.VertexElementUsage &&
                        element.UsageIndex == otherElement.UsageIndex &&
                        element.VertexElementFormat == otherElement.VertexElementFormat)
                    {
                        hadCorrespondingElement = true;
                        break;
                    }
                }

                // The first matching element in toDecl wins; a later element with the same usage,
                // index and format never receives data.
                if (hadCorrespondingElement)
                {
                    //record the correspondence
                    fromIndexToToIndex.Add(j);
                }
                else
                {
                    //mark that we don't have one.
                    fromIndexToToIndex.Add(-1);
                }
            }

            // The new array starts zero-filled, so any to-element with no source, such as a newly
            // added tangent slot, holds zero bytes until written.
            int newBytesLength = vertexCount * toDecl.GetVertexStrideSize(toStreamIndex);
            byte[] newVertexData = new byte[newBytesLength];

            //copy the data
            int toStride = toDecl.GetVertexStrideSize(toStreamIndex);
            int fromStride = fromDecl.GetVertexStrideSize(fromStreamIndex);

            for (int i = 0; i < fromIndexToToIndex.Count; i++)
            {
                int j = fromIndexToToIndex[i];

                if (j == -1)
                    continue; //we have nothing to assign to for this vertex

                VertexElement fromElement = fromDecl.GetVertexElements()[i];
                VertexElement toElement = toDecl.GetVertexElements()[j];

                // Example: a source stride of 32 and a target stride of 56, with the normal at
                // offset 12 in both, copy vertex 2's normal from bytes 76 onward to bytes 124
                // onward.
                for (int vertex = 0; vertex < vertexCount; vertex++)
                {
                    // The byte count comes from the source declaration and covers any padding up
                    // to the next element in the same stream.
                    for (int by = 0; by < GetVertexElementSize(fromDecl, i); by++)
                    {
                        newVertexData[vertex * toStride + toElement.Offset + by] =
                            oldVertexData[vertex * fromStride + fromElement.Offset + by];
                    }
                }
            }

            // The result is a new buffer on the same device with the same usage flags, sized for
            // vertexCount vertices of the new layout; the input buffer is not written.
            VertexBuffer ret = new VertexBuffer(vb.GraphicsDevice, toDecl, vertexCount, vb.BufferUsage);
            ret.SetData(newVertexData);
            return ret;
        }

        //given an element index will return the number of bytes the element takes in its stream
        public static int GetVertexElementSize(VertexDeclaration decl, int elementIndex)
        {
            // Stays 0 when elementIndex is past the end of the element array.
            int ret = 0;

            VertexElement[] elements = decl.GetVertexElements();

            if (elements.Length > elementIndex)
            {
                VertexElement element = elements[elementIndex];

                //find next element in stream
                int nextElement = -1;
                // Only the next entry in the array is checked, so the size is right only when
                // elements of a stream are listed in order of increasing offset.
                if (elements.Length > elementIndex + 1)
                {
                    VertexElement e = elements[elementIndex + 1];
                    if (e.Stream == element.Stream)
                        nextElement = elementIndex + 1;
                }
                //if no one uses the stream after this vertex's stream, then we want the num bytes up to the end of the stream
                if (nextElement != -1)
                {
                    // Example: a position at offset 0 followed by a normal at offset 12 in the
                    // same stream gives a position size of 12 bytes.
                    ret = elements[nextElement].Offset - element.Offset;
                }
                else
                {
                    // Example: the last element of a stream, a texture coordinate at offset 24 in
                    // a 32-byte stride, gets 32 - 24 = 8 bytes.
                    ret = decl.GetVertexStrideSize(element.Stream) - element.Offset;
                }
            }
            return ret;
        }

        /// <summary>
        /// Calculates a tangent vector an a binormal vector in addition to the normal vector given
        /// the vertex and index buffers are in the corresponding format.  Model loaders often know how
        /// to create normal vectors but don't take the effort to create tangent vectors.
        /// 
        /// if either calculateTangents and calculateBinormals are false, then this method does nothing.
        /// if calculateTangents is true, then space in the vertex declaration will be (if not already present) added for
        /// the tangents, and the fromVB, and fromDecl will be modified to account for this.  Similarly for calculateBinormals...
        /// </summary>
        public static void CalculateTangents(IndexBuffer IB, ref VertexBuffer fromVB, ref VertexDeclaration fromDecl,
                bool calcTangent, bool calcBinormal, int iStream)
        {
            //If we need to calculate the tangents but the format doesn't allow, we need to modify the format & vb a bit
            if ((GetVertexElementByteOffset(fromDecl, VertexElementUsage.Tangent, 0, iStream) == -1 && calcTangent) ||
                (GetVertexElementByteOffset(fromDecl, VertexElementUsage.Binormal, 0, iStream) == -1 && calcBinormal))
            {
                // The old elements are kept in order and the new ones are added after them, so
                // existing offsets and data do not move.
                VertexElement[] oldElements = fromDecl.GetVertexElements();
                // Adds a slot only for a requested element that is missing.
                calcTangent &= GetVertexElementByteOffset(fromDecl, VertexElementUsage.Tangent, 0, iStream) == -1;
                calcBinormal &= GetVertexElementByteOffset(fromDecl, VertexElementUsage.Binormal, 0, iStream) == -1;
                VertexElement[] newElements = new VertexElement[oldElements.Length + (calcTangent ? 1 : 0) + (calcBinormal ? 1 : 0)];
                oldElements.CopyTo(newElements, 0);

                if (calcTangent)
                {
                    // The tangent goes at the old stride, just past the end of the existing vertex
                    // data; with a 32-byte stride it lands at offset 32.
                    newElements[oldElements.Length] =
                        new VertexElement(
                            (short)fromDecl.GetVertexStrideSize(iStream),
                            VertexElementFormat.Vector3,
                            VertexElementUsage.Tangent, 0);
                }
                if (calcBinormal)
                {
                    // The binormal follows the tangent's 12 bytes when both are added, at offset
                    // 44 for a 32-byte stride, or at the old stride when only the binormal is new.
                    newElements[oldElements.Length + (calcTangent ? 1 : 0)] =
                        new VertexElement(
                            (short)(fromDecl.GetVertexStrideSize(iStream) + (calcTangent ? 12 : 0)),
                            VertexElementFormat.Vector3,
                            VertexElementUsage.Binormal, 0);
                }


                VertexDeclaration newDecl = new VertexDeclaration(newElements);
                // The buffer is converted to the new layout, copying the old elements across and
                // zero-filling the new slots, before the declaration reference is replaced.
                fromVB = ConvertVB(fromVB, fromDecl, iStream, newDecl, iStream);
                // The caller's declaration is replaced as well, so later offset lookups see the
                // new tangent and binormal slots.
                fromDecl = newDecl;
            }

            // One running sum per vertex; each starts at zero and collects contributions from
            // every triangle that uses the vertex.
            Vector3[] tanArray = new Vector3[fromVB.SizeInBytes / fromDecl.GetVertexStrideSize(iStream)];
            Vector3[] binormArray = new Vector3[fromVB.SizeInBytes / fromDecl.GetVertexStrideSize(iStream)];
            int vertexCount = fromVB.SizeInBytes / fromDecl.GetVertexStrideSize(iStream);
            // The whole vertex stride is read, so byte reads below use vertex index times stride
            // plus the element's offset.
            int vertexBytes = vertexCount * fromDecl.GetVertexStrideSize(iStream);
            byte[] vertexData = new byte[vertexBytes];
            fromVB.GetData<byte>(vertexData);

            // Each offset is -1 when the element is absent; the reads below take position and
            // normal as three floats and the texture coordinate as two floats.
            int offsetPosition = GetVertexElementByteOffset(fromDecl, VertexElementUsage.Position, 0, iStream);
            int offsetNormal = GetVertexElementByteOffset(fromDecl, VertexElementUsage.Normal, 0, iStream);
            int offsetTex = GetVertexElementByteOffset(fromDecl, VertexElementUsage.TextureCoordinate, 0, iStream);
            int offsetTangent = GetVertexElementByteOffset(fromDecl, VertexElementUsage.Tangent, 0, iStream);
            int offsetBinormal = GetVertexElementByteOffset(fromDecl, VertexElementUsage.Binormal, 0, iStream);
            int vertexStrideSize = fromDecl.GetVertexStrideSize(iStream);

            int indexCount = 0;

            // The two branches run the same steps and differ only in whether indices are read as
            // 16-bit or 32-bit values.
            if (IB.IndexElementSize == IndexElementSize.SixteenBits)
            {
                // Sixteen-bit indices take two bytes each, so a 600-byte index buffer holds 300
                // indices.
                indexCount = IB.SizeInBytes / 2;
                ushort[] indexData = new ushort[indexCount];
                IB.GetData<ushort>(indexData);

                // The indices are taken as a triangle list: each group of three forms one
                // triangle, and one or two leftover indices are ignored.
                int triangleCount = indexCount / 3;

                for (int i = 0; i < triangleCount; i++)
                {
                    // A float's byte position is the vertex index times the stride plus the
                    // element offset; y and z follow at +4 and +8.
                    float _x = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition);
                    float _y = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition + 4);
                    float _z = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v1 = new Vector3(_x, _y, _z);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition + 4);
                    _z = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v2 = new Vector3(_x, _y, _z);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition + 4);
                    _z = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v3 = new Vector3(_x, _y, _z);

                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetTex + 4);
                    Vector2 w1 = new Vector2(_x, _y);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetTex + 4);
                    Vector2 w2 = new Vector2(_x, _y);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetTex + 4);
                    Vector2 w3 = new Vector2(_x, _y);

                    // Edge vectors from the first corner to the second and third corners, in
                    // position space.
                    float x1 = v2.X - v1.X;
                    float x2 = v3.X - v1.X;
                    float y1 = v2.Y - v1.Y;
                    float y2 = v3.Y - v1.Y;
                    float z1 = v2.Z - v1.Z;
                    float z2 = v3.Z - v1.Z;

                    // The matching edges in texture space; s is the U change and t the V change
                    // along each edge.
                    float s1 = w2.X - w1.X;
                    float s2 = w3.X - w1.X;
                    float t1 = w2.Y - w1.Y;
                    float t2 = w3.Y - w1.Y;

                    // Inverse determinant of the 2x2 matrix of texture-coordinate edges. Example:
                    // s1=1, t1=0, s2=0, t2=1 gives 1/(1*1-0*0) = 1, so tangentDir equals the first
                    // position edge and binormalDir the second. If the three texture coordinates
                    // are collinear or repeated, the determinant is 0 and r becomes infinite.
                    float r = 1.0f / (s1 * t2 - s2 * t1);
                    // Tangent points where the texture U coordinate grows across the triangle;
                    // binormalDir points where V grows. Both are solved from the position edges and
                    // texture edges.
                    Vector3 tangentDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                    Vector3 binormalDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                    // Each corner of the triangle gets the full triangle direction added;
                    // averaging happens only through the normalization in the write pass.
                    tanArray[indexData[i * 3]] += tangentDir;
                    tanArray[indexData[i * 3 + 1]] += tangentDir;
                    tanArray[indexData[i * 3 + 2]] += tangentDir;

                    binormArray[indexData[i * 3]] += binormalDir;
                    binormArray[indexData[i * 3 + 1]] += binormalDir;
                    binormArray[indexData[i * 3 + 2]] += binormalDir;
                }

                // The write pass covers every vertex in the buffer, including vertices that no
                // triangle references.
                int vertices = fromVB.SizeInBytes / fromDecl.GetVertexStrideSize(iStream);

                for (int j = 0; j < vertices; j++)
                {
                    // The stored normal is read back to orthogonalize the summed tangent and
                    // binormal against it.
                    float _x = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal);
                    float _y = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal + 4);
                    float _z = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal + 8);
                    Vector3 n = new Vector3(_x, _y, _z);
                    // The tangent is written whenever the declaration has a tangent slot, whether
                    // or not calcTangent was requested.
                    if (offsetTangent != -1)
                    {
                        Vector3 t = tanArray[j];
                        // Removes the part of the summed tangent that lies along the normal, then
                        // scales it to unit length. Example: n = (0,0,1) and t = (2,0,1) give
                        // (2,0,0) and then (1,0,0).
                        t = Vector3.Normalize(t - n * Vector3.Dot(n, t));

                        // Each float is turned into four bytes with the same BitConverter byte
                        // order used for reading, then copied into the vertex bytes.
                        byte[] x = BitConverter.GetBytes(t.X);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i] = x[i];

                        x = BitConverter.GetBytes(t.Y);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i + 4] = x[i];

                        x = BitConverter.GetBytes(t.Z);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i + 8] = x[i];
                    }
                    if (offsetBinormal != -1)
                    {
                        Vector3 bn = binormArray[j];
                        // The binormal is orthogonalized against the normal only, not against the
                        // tangent.
                        bn = Vector3.Normalize(bn - n * Vector3.Dot(n, bn));

                        byte[] x = BitConverter.GetBytes(bn.X);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i] = x[i];

                        x = BitConverter.GetBytes(bn.Y);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i + 4] = x[i];

                        x = BitConverter.GetBytes(bn.Z);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i + 8] = x[i];
                    }
                }
                // The edited bytes are written back into fromVB, which may be the new buffer made
                // by the conversion above.
                fromVB.SetData<byte>(vertexData);
            }
            else if (IB.IndexElementSize == IndexElementSize.ThirtyTwoBits)
            {
                // Thirty-two-bit indices take four bytes each, so the index count is the byte size
                // divided by four.
                indexCount = IB.SizeInBytes / 4;
                int[] indexData = new int[indexCount];
                IB.GetData<int>(indexData);

                int triangleCount = indexCount / 3;

                for (int i = 0; i < triangleCount; i++)
                {
                    float _x = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition);
                    float _y = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition + 4);
                    float _z = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v1 = new Vector3(_x, _y, _z);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition + 4);
                    _z = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v2 = new Vector3(_x, _y, _z);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition + 4);
                    _z = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetPosition + 8);
                    Vector3 v3 = new Vector3(_x, _y, _z);

                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3] * vertexStrideSize + offsetTex + 4);
                    Vector2 w1 = new Vector2(_x, _y);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 1] * vertexStrideSize + offsetTex + 4);
                    Vector2 w2 = new Vector2(_x, _y);
                    _x = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetTex);
                    _y = BitConverter.ToSingle(vertexData, indexData[i * 3 + 2] * vertexStrideSize + offsetTex + 4);
                    Vector2 w3 = new Vector2(_x, _y);

                    float x1 = v2.X - v1.X;
                    float x2 = v3.X - v1.X;
                    float y1 = v2.Y - v1.Y;
                    float y2 = v3.Y - v1.Y;
                    float z1 = v2.Z - v1.Z;
                    float z2 = v3.Z - v1.Z;

                    float s1 = w2.X - w1.X;
                    float s2 = w3.X - w1.X;
                    float t1 = w2.Y - w1.Y;
                    float t2 = w3.Y - w1.Y;

                    // Same inverse determinant of the texture edges as in the 16-bit branch, with
                    // the same result when the three texture coordinates are collinear.
                    float r = 1.0f / (s1 * t2 - s2 * t1);
                    Vector3 tangentDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                    Vector3 binormalDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                    tanArray[indexData[i * 3]] += tangentDir;
                    tanArray[indexData[i * 3 + 1]] += tangentDir;
                    tanArray[indexData[i * 3 + 2]] += tangentDir;

                    binormArray[indexData[i * 3]] += binormalDir;
                    binormArray[indexData[i * 3 + 1]] += binormalDir;
                    binormArray[indexData[i * 3 + 2]] += binormalDir;
                }

                // As in the 16-bit branch, the write pass covers every vertex in the buffer, not
                // only those referenced by triangles.
                int vertices = fromVB.SizeInBytes / fromDecl.GetVertexStrideSize(iStream);

                for (int j = 0; j < vertices; j++)
                {
                    float _x = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal);
                    float _y = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal + 4);
                    float _z = BitConverter.ToSingle(vertexData, j * vertexStrideSize + offsetNormal + 8);
                    Vector3 n = new Vector3(_x, _y, _z);
                    if (offsetTangent != -1)
                    {
                        Vector3 t = tanArray[j];
                        // Same projection onto the plane perpendicular to the normal, followed by
                        // normalization.
                        t = Vector3.Normalize(t - n * Vector3.Dot(n, t));

                        byte[] x = BitConverter.GetBytes(t.X);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i] = x[i];

                        x = BitConverter.GetBytes(t.Y);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i + 4] = x[i];

                        x = BitConverter.GetBytes(t.Z);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetTangent + i + 8] = x[i];
                    }
                    if (offsetBinormal != -1)
                    {
                        Vector3 bn = binormArray[j];
                        bn = Vector3.Normalize(bn - n * Vector3.Dot(n, bn));

                        byte[] x = BitConverter.GetBytes(bn.X);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i] = x[i];

                        x = BitConverter.GetBytes(bn.Y);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i + 4] = x[i];

                        x = BitConverter.GetBytes(bn.Z);
                        for (int i = 0; i < x.Length; i++)
                            vertexData[j * vertexStrideSize + offsetBinormal + i + 8] = x[i];
                    }
                }
                // Writes the tangent and binormal results back into the buffer that fromVB now
                // refers to.
                fromVB.SetData<byte>(vertexData);
            }
        }

        /// <summary>
        /// Returns the byte offset of the first element in the given stream whose usage and usage
        /// index match, or -1 when none does; CalculateTangents relies on the -1 value both to
        /// decide when to widen the declaration and to skip writing absent slots.
        /// </summary>
        public static int GetVertexElementByteOffset(VertexDeclaration decl, VertexElementUsage usage, byte usageIndex, int stream)
        {
            VertexElement[] elements = decl.GetVertexElements();

            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i].Stream == stream &&
                    elements[i].VertexElementUsage == usage &&
                    elements[i].UsageIndex == usageIndex)
                {
                    return elements[i].Offset;
                }
            }
            return -1;
        }
    }
}
