/*
 * Collision between axis-aligned boxes and spheres, kept in three static registries: moving
 * colliders, static colliders and world colliders. Update tests each pair of moving colliders
 * once, then every moving collider against all static and world ones. Each hit calls
 * HandleCollision on both entities, with the contact points swapped for the second. Radius and
 * Extents are kept in step, so any collider can be treated as a sphere or as a box. Box bounds are
 * cached once per Update pass through a shared counter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaveIn
{
	public class Collider
	{
		public enum ColliderType
		{
			Sphere,
			AABBox,
		}
		private static List<Collider> colliderList = new List<Collider>();
		private static List<Collider> staticColliderList = new List<Collider>();
		private static List<Collider> worldColliderList = new List<Collider>();

		private Entity entity;
		private ColliderType type;
		private Vector3 extents = Vector3.Zero;
		private Vector3 offset = Vector3.Zero;
		private float radius;

		private Vector3 worldmin = Vector3.Zero;
		private Vector3 worldmax = Vector3.Zero;
		private static uint updateMarker = 0;
		private uint marker;

		public Entity Entity
		{
			get
			{
				return entity;
			}
		}
		public Vector3 Position
		{
			get
			{
				if (entity != null)
				{
					return offset + entity.Transform.Position;
				}
				return offset;
			}
		}
		public Vector3 Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}
		public ColliderType Type
		{
			get
			{
				return type;
			}
		}
		public float Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
				// Extents become r/√3 on each axis, which puts the box's corners on the sphere.
				// For example, r = 32 gives about 18.48.
				float extent = (float)Math.Sqrt(radius * radius / 3.0f);
				extents = new Vector3(extent, extent, extent);
			}
		}
		public Vector3 Extents
		{
			get
			{
				return extents;
			}
			set
			{
				extents = value;
				// Radius becomes the corner distance, so extents of (32, 32, 32) give about 55.4.
				radius = extents.Length();
			}
		}
		private bool bStatic;
		public bool Static
		{
			get
			{
				return bStatic;
			}
			set
			{
				// Static decides which list a collider lives in. An added collider is therefore
				// taken out and re-added so it moves to the matching list; a world collider stays one.
				if (Added)
				{
					bool bWorld = WorldCollider;
					RemoveCollider();
					bStatic = value;
					AddCollider();
					if (bWorld)
					{
						AddWorldCollider();
					}
				}
				else
				{
					bStatic = value;
				}
			}
		}
		private bool bTrigger;
		public bool Trigger
		{
			get
			{
				return bTrigger;
			}
			set
			{
				bTrigger = value;
			}
		}
		/// <summary>
		/// Uses the Vector3 constructor, so the result is an AABBox with half-extents fRadius on
		/// every axis and Radius fRadius·√3 (16 gives about 27.7).
		/// </summary>
		static public Collider CreateSphereCollider(Entity e, float fRadius)
		{
			return new Collider(e, new Vector3(fRadius, fRadius, fRadius));
		}
		static public Collider CreateStandardCollider(Entity e)
		{
			return new Collider(e, new Vector3(32.0f, 32.0f, 32.0f));
		}
		public Collider(Entity e, float r)
		{
			entity = e;
			type = ColliderType.Sphere;
			offset = new Vector3(0, 0, 0);

			Radius = r;
		}
		public Collider(Entity e, Vector3 off, float r)
		{
			entity = e;
			type = ColliderType.Sphere;
			offset = off;
			Radius = r;
		}
		public Collider(Entity e, Vector3 ext)
		{
			entity = e;
			type = ColliderType.AABBox;
			offset = new Vector3(0, 0, 0);
			Extents = ext;
		}
		public Collider(Entity e, Vector3 off, Vector3 ext)
		{
			entity = e;
			type = ColliderType.AABBox;
			offset = off;
			Extents = ext;
		}
		~Collider()
		{
			// The static lists keep every added collider reachable, so this finalizer can run only
			// after the collider has been removed, and then it has nothing to do.
			RemoveCollider();
		}

		private bool Added = false;
		private bool WorldCollider;
		public void AddCollider()
		{
			if (!Added)
			{
				if (bStatic)
				{
					staticColliderList.Add(this);
				}
				else
				{
					colliderList.Add(this);
				}
				Added = true;
			}
		}
		public void AddWorldCollider()
		{
			if (!WorldCollider)
			{
				worldColliderList.Add(this);
				WorldCollider = true;
			}
		}
		public void RemoveCollider()
		{
			if (Added)
			{
				if (bStatic)
				{
					staticColliderList.Remove(this);
				}
				else
				{
					colliderList.Remove(this);
				}
				Added = false;
			}
			if (WorldCollider)
			{
				worldColliderList.Remove(this);
				WorldCollider = false;
			}
		}

		public static void Update()
		{
			++updateMarker;

			int i = 0, j = 0;
			Vector3 pt1 = Vector3.Zero, pt2 = Vector3.Zero;
			Collider collider1 = null, collider2;

			for (i = 0; i < colliderList.Count; ++i)
			{
				collider1 = colliderList[i];
				// j starts at i + 1, so each moving pair is tested once, not twice.
				for (j = i + 1; j < colliderList.Count; ++j)
				{
					collider2 = colliderList[j];
					TestCollider(collider1, collider2, ref pt1, ref pt2);
				}
				if (!collider1.Static)
				{
					for (j = 0; j < staticColliderList.Count; j++)
					{
						collider2 = staticColliderList[j];
						TestCollider(collider1, collider2, ref pt1, ref pt2);
					}
					for (j = 0; j < worldColliderList.Count; j++)
					{
						collider2 = worldColliderList[j];
						TestCollider(collider1, collider2, ref pt1, ref pt2);
					}
				}
			}
		}

		public static void TestCollider(Collider collider1, Collider collider2, ref Vector3 pt1, ref Vector3 pt2)
		{
			// Two static colliders never report a hit, and neither do two triggers.
			if (collider1.Static && collider2.Static)
			{
				return;
			}
			if (collider1.Trigger && collider2.Trigger)
			{
				return;
			}
			
			bool bDidCollide = false;
			if (collider1.Type == ColliderType.Sphere)
			{
				if (collider2.Type == ColliderType.Sphere)
				{
					bDidCollide = collider1.SphereVsSphere(collider2, ref pt1, ref pt2);
				}
				else
				{
					bDidCollide = collider1.SphereVsAABBox(collider2, ref pt1, ref pt2);
				}
			}
			else if (collider2.Type == ColliderType.Sphere)
			{
				bDidCollide = collider1.AABBoxVsSphere(collider2, ref pt1, ref pt2);
			}
			else
			{
				bDidCollide = collider1.AABBoxVsAABBox(collider2, ref pt1, ref pt2);
			}
			if (bDidCollide)
			{
				// pt1 and pt2 go to the second entity in the opposite order, so each entity
				// receives its own point first.
				if (collider1.Entity != null)
				{
					collider1.Entity.HandleCollision(collider2, pt1, pt2);
				}
				if (collider2.Entity != null)
				{
					collider2.Entity.HandleCollision(collider1, pt2, pt1);
				}
			}
		}

		public bool SphereVsAABBox(Collider xBox, ref Vector3 xP0, ref Vector3 xP1)
		{
			// The output references are swapped, so xP0 still receives this sphere's point and xP1
			// the box's.
			return xBox.AABBoxVsSphere(this, ref xP1, ref xP0);
		}

		public bool SphereVsSphere(Collider xSphere, ref Vector3 pP0, ref Vector3 pP1)
		{
			Vector3 pDirection = xSphere.Position - Position;
			float dsp = Vector3.Dot(pDirection, pDirection);
			float distance = Radius + xSphere.Radius;
			float d2 = distance * distance;
			// Spheres that only touch, with the distance equal to the radius sum, don't count.
			// Example: radii 10 and 10, centres 15 apart on X, this centre at the origin. Then 225
			// < 400, so they hit, with pP0 = (10,0,0) and pP1 = (5,0,0).
			if (dsp >= d2)
			{
				return false;
			}
			// Equal centres give no direction between them, so they are parted along X.
			pDirection = (dsp > 0.0f) ? pDirection / (float)Math.Sqrt(dsp) : Vector3.UnitX;
			pP0 = Position + (pDirection * Radius);
			pP1 = xSphere.Position - (pDirection * xSphere.Radius);
			return true;
		}

		internal bool AxisIntersect(float min0, float max0, float min1, float max1, ref float d)
		{
			// d0 and d1 are the overlaps measured from each side. The smaller wins: d0 as a
			// positive value, d1 negated. Example: [0, 10] against [8, 20] gives d0 = 20 and d1 =
			// 2, so d = -2. Intervals that only touch (overlap 0) count as intersecting.
			float d0 = max1 - min0;
			float d1 = max0 - min1;
			if (d0 < 0 || d1 < 0)
			{
				return false;
			}
			if (d0 < d1)
			{
				d = d0;
			}
			else
			{
				d = -d1;
			}
			return true;
		}
		public void UpdateState()
		{
			marker = updateMarker;
			worldmin = Position - Extents;
			worldmax = Position + Extents;
		}

		public void GetMinMax(out Vector3 min, out Vector3 max)
		{
			// Bounds come from the first query after each Update starts, so movement later in the
			// same pass isn't seen by box tests.
			if (marker != updateMarker)
			{
				UpdateState();
			}
			min = worldmin;
			max = worldmax;
		}
		public bool AABBoxVsAABBox(Collider xBox, ref Vector3 xP0, ref Vector3 xP1)
		{
			Vector3 vMin0, vMax0;
			GetMinMax(out vMin0, out vMax0);
			Vector3 vMin1, vMax1;
			xBox.GetMinMax(out vMin1, out vMax1);

			Vector3 vResult = new Vector3(0.0f, 0.0f, 0.0f);
			// Axes are tested in the order X, Z, Y, stopping at the first gap.
			if (!AxisIntersect(vMin0.X, vMax0.X, vMin1.X, vMax1.X, ref vResult.X))
			{
				return false;
			}
			if (!AxisIntersect(vMin0.Z, vMax0.Z, vMin1.Z, vMax1.Z, ref vResult.Z))
			{
				return false;
			}
			if (!AxisIntersect(vMin0.Y, vMax0.Y, vMin1.Y, vMax1.Y, ref vResult.Y))
			{
				return false;
			}
			// Only the axis with the smallest overlap magnitude is kept, and the others are
			// zeroed. On ties, X beats Y and the earlier winner beats Z.
			float fLeastOverlap = Math.Abs(vResult.X);
			if (Math.Abs(vResult.Y) < fLeastOverlap)
			{
				fLeastOverlap = Math.Abs(vResult.Y);
				vResult.X = 0.0f;
			}
			else
			{
				vResult.Y = 0.0f;
			}
			if (Math.Abs(vResult.Z) < fLeastOverlap)
			{
				vResult.X = vResult.Y = 0.0f;
			}
			else
			{
				vResult.Z = 0.0f;
			}
			// Unlike the sphere tests, this gives a zero vector and the penetration vector instead
			// of two contact points.
			xP0 = new Vector3(0.0f, 0.0f, 0.0f);
			xP1 = vResult;
			return true;
		}
		public bool AABBoxVsSphere(Collider xSphere, ref Vector3 ptBox, ref Vector3 ptSphere)
		{
			Vector3 relpos = (xSphere.Position) - (Position);
			Vector3 size = Extents;
			// Each of xd, yd and zd is how far the sphere's centre lies inside the box on that
			// axis; a negative value means outside on that axis.
			float xd = size.X - Math.Abs(relpos.X);
			float yd = size.Y - Math.Abs(relpos.Y);
			float zd = size.Z - Math.Abs(relpos.Z);
			bool xout = xd < 0;
			bool yout = yd < 0;
			bool zout = zd < 0;
			bool xyz_inside = !(xout | yout | zout);
			// With the centre inside the box, the nearest face is chosen, with ties keeping X,
			// then Y. ptBox is the point on that face straight out from the centre, and ptSphere
			// is the sphere's surface point facing the other way. A zero relpos component makes
			// Math.Sign return 0, so that axis adds no offset.
			if (xyz_inside)
			{
				float fLeast = xd;
				ptBox = new Vector3(xd * Math.Sign(relpos.X), 0, 0);
				ptSphere = new Vector3(-xSphere.Radius * Math.Sign(relpos.X), 0, 0);
				if (yd < fLeast)
				{
					fLeast = yd;
					ptBox = new Vector3(0, yd * Math.Sign(relpos.Y), 0);
					ptSphere = new Vector3(0, -xSphere.Radius * Math.Sign(relpos.Y), 0);
				}
				if (zd < fLeast)
				{
					fLeast = zd;
					ptBox = new Vector3(0, 0, zd * Math.Sign(relpos.Z));
					ptSphere = new Vector3(0, 0, -xSphere.Radius * Math.Sign(relpos.Z));
				}
				ptBox += xSphere.Position;
				ptSphere += xSphere.Position;
				return true;
			}
			// Clamping only the outside axes gives the point on the box closest to the sphere's
			// centre.
			ptBox = relpos;
			if (xout)
			{
				ptBox.X = Math.Sign(relpos.X) * size.X;
			}
			if (yout)
			{
				ptBox.Y = Math.Sign(relpos.Y) * size.Y;
			}
			if (zout)
			{
				ptBox.Z = Math.Sign(relpos.Z) * size.Z;
			}
			ptBox += Position;
			Vector3 n = ptBox - xSphere.Position;
			float csp = Vector3.Dot(n, n);
			float r2 = xSphere.Radius * xSphere.Radius;
			// At least one axis is outside, so csp is above 0 past this test and the division
			// below is defined. Example: box half-extent 16 at the origin, sphere of radius 10 at
			// (20,0,0). Then ptBox = (16,0,0), csp = 16 < 100, and ptSphere = (10,0,0).
			if (csp >= r2)
			{
				return false;
			}
			n /= (float)Math.Sqrt(csp);
			n *= xSphere.Radius;
			ptSphere = n;
			ptSphere += xSphere.Position;
			return true;
		}
	}
}
