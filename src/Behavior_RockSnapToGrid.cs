/*
 * Slides a rock to the centre of grid cell (x, z) at its current height, holding that cell in the
 * cave's occupancy data while it moves. Start claims the cell, or turns the rock into a crumbling
 * one if another entity already holds the cell. End gives the cell back. Once the rock arrives,
 * Update snaps it, chooses falling or idle, raises a coloured RockHit event and asks the game to
 * check for matches.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Behavior_RockSnapToGrid : Behavior
	{
		Vector3 vDst;
		int GridX;
		int GridZ;

		public Behavior_RockSnapToGrid(Entity e, int x, int z)
			: base(e)
		{
			GridX = x;
			GridZ = z;

			vDst = new Vector3(0.0f, 0.0f, 0.0f);
			CaveInGame.GameData.CaveData.GetWorldPosition(x, z, ref vDst);
			// Only X and Z come from the grid, so the slide stays horizontal.
			vDst.Y = e.Transform.Position.Y;
		}
		~Behavior_RockSnapToGrid()
		{
		}

		public override void Start(Behavior lastBehavior)
		{
			if (!CaveInGame.GameData.CaveData.AmIOccupying(GridX, GridZ, Entity))
			{
				if (CaveInGame.GameData.CaveData.IsOccupied(GridX, GridZ))
				{
					// Returning here skips base.Start and the claim, so the crumbling rock never
					// holds this cell.
					Entity.SetBehavior(new Behavior_RockCrumble(Entity));
					return;
				}

				CaveInGame.GameData.CaveData.SetOccupied(GridX, GridZ, Entity, true);
			}
			base.Start(lastBehavior);
		}
		public override void End(Behavior nextBehavior)
		{
			if (CaveInGame.GameData.CaveData.AmIOccupying(GridX, GridZ, Entity))
			{
				CaveInGame.GameData.CaveData.SetOccupied(GridX, GridZ, Entity, false);
			}
			base.End(nextBehavior);
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			Entity.MoveDir = new Vector3(vDst.X - Entity.Transform.Position.X, vDst.Y - Entity.Transform.Position.Y, vDst.Z - Entity.Transform.Position.Z);
			float fSeconds = (float)elapsedTime.TotalSeconds;
			// A squared length of 0.001 is a distance of about 0.03 units; closer than that, the
			// rock counts as arrived.
			if (Entity.MoveDir.LengthSquared() < 0.001f)
			{
				Entity.SnapToGridPosition(Entity.Transform.Position.Y);
				if (Entity.CheckPitFall())
				{
					Entity.SetBehavior(new Behavior_RockFalling(Entity, Entity.Transform.Position.Y));
				}
				else
				{
					Entity.SetBehavior(new Behavior_RockIdle(Entity));
				}

				BasicEventColor evt = new BasicEventColor("RockHit", Entity.Transform.Position, EntityRenderer.ColorById[Entity.Desc.iParam4]);
				CaveInGame.GameData.Event(evt);

				// The cast expects a Rock; any other entity type throws InvalidCastException here.
				CaveInGame.GameData.CheckMatches((Rock)Entity);
			}
			else
			{
				// Each step covers the fraction min(1, dt·32) of the remaining gap. At 60 frames
				// per second that is about 53%, so the gap shrinks geometrically. A step of 1/32 s
				// or longer lands exactly on the target.
				Entity.Transform.Position += Entity.MoveDir * Math.Min(1.0f, (fSeconds * 32.0f));
			}

			base.Update(time, elapsedTime);
		}
	}
}
