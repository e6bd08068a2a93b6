/*
 * Acts as a dynamite stick in one of two modes, chosen by iParam4. With 1 it is lit; any other
 * value makes it a pickup. A pickup floats tilted with a spark emitter. When touched, it either
 * raises the dynamite count (capped at 3) or, in battle mode, spawns a lit copy in its place, and
 * then removes itself. A lit stick lies flat, gets a 5-second life and a danger trigger when added
 * to the world, and creates explosion events and an explosion trigger when removed.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class DynamiteStick : Item
    {
        /// <summary>
        /// Set only in the constructor from iParam4 == 1, and fixed for the stick's lifetime.
        /// </summary>
        private bool m_bLit;

        public DynamiteStick(EntityDesc entityDesc)
            : base(entityDesc, entityDesc.iParam4 != 1)
        {
            Life = StandardItemLife;
            m_bLit = entityDesc.iParam4 == 1;
        }

        public override void OnFlickerFromWorld()
        {
            // Only an unlit stick that has not been picked up throws a spark.
            if (!Touched && !m_bLit)
            {
                BasicEvent e = new BasicEvent("ItemSpark", this.Transform.Position, "");
                CaveInGame.GameData.Event(e);
            }
            base.OnFlickerFromWorld();
        }

        public override void OnTouched(Miner m)
        {
            // A lit stick cannot be picked up.
            if (m_bLit)
                return;

            BasicEvent e = new BasicEvent("DynamiteStickTouched", this.Transform.Position, "");
            CaveInGame.GameData.Event(e);

            if (CaveInGame.GameData.IsBattleMode())
            {
                // Copies the position, type and param1 to param3 but sets iParam4 to 1, so a stick
                // built from it takes the lit branch. The fParam fields are not copied.
                EntityDesc newDesc = new EntityDesc();
                newDesc.x = this.Desc.x;
                newDesc.y = this.Desc.y;
                newDesc.z = this.Desc.z;
                newDesc.type = this.Desc.type;
                newDesc.param1 = this.Desc.param1;
                newDesc.param2 = this.Desc.param2;
                newDesc.param3 = this.Desc.param3;
                newDesc.iParam4 = 1;
                CaveInGame.GameData.CreateEntity(newDesc);
            }
            else
            {
                // At 3 sticks a further pickup is still consumed but adds nothing.
                if (CaveInGame.GameData.NumDynamite < 3)
                {
                    CaveInGame.GameData.NumDynamite++;
                }
            }

            // Emitters are cleared and the stick is removed after the event, with the base touch
            // handling last.
            AddParticleEmitters(null, null);
            CaveInGame.GameData.RemoveEntity(this);

            base.OnTouched(m);
        }

        public override void OnAddToWorld()
        {
            if (m_bLit)
            {
                // Lit: static, upright and on the floor (Y = 0).
                this.ItemFloatType = ItemFloatType.Static;
                this.Transform.Rotation = Quaternion.Identity;
                Vector3 vPos = this.Transform.Position;
                vPos.Y = 0f;
                this.Transform.Position = vPos;

                BasicEvent e = new BasicEvent("DynamiteStickLit", this.Transform.Position, "");
                CaveInGame.GameData.Event(e);

                Life = 5.0f; // match with explosion trigger
                CreateDangerTrigger();

                // Flame particles start 24 units along -X and rise at 36 units per second. They go
                // in the second emitter slot.
                Particle v2 = new Particle(new Vector3(vPos.X - 24, vPos.Y, vPos.Z),
                    5, 1.1f, new Vector4(1, 0, 0, 1), Vector4.Zero, Vector3.Up * 36);

                Particle v3 = new Particle(new Vector3(vPos.X - 24, vPos.Y, vPos.Z),
                    10, 1.25f, new Vector4(1, 1, 0, 1), Vector4.Zero, Vector3.Up * 36);

                AddParticleEmitters(null, new ParticleEmitter(null, ParticleType.Fuzz, 9999999f, 0.025f, v2, v3));
            }
            else
            {
                // Unlit: a spark emitter 36 units above the stick goes in the first slot, and the
                // model is tilted by 30 about X.
                Vector3 vPos = this.Transform.Position;
                Particle v2 = new Particle(new Vector3(vPos.X - 1, vPos.Y + 36, vPos.Z - 1),
                    20, 0.1f, new Vector4(1, 0, 0, 1), Vector4.Zero, Vector3.Zero);

                Particle v3 = new Particle(new Vector3(vPos.X + 1, vPos.Y + 36, vPos.Z + 1),
                    40, 0.25f, new Vector4(1, 1, 0, 1), Vector4.Zero, Vector3.Zero);

                AddParticleEmitters(new ParticleEmitter(null, ParticleType.Fuzz, 9999999f, 0.025f, v2, v3), null);

                this.Transform.PreRotate(30, 0, 0);
            }

            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            if (m_bLit)
            {
                // A lit stick's removal is its detonation: sound, camera shake and cave quake
                // events, and then the explosion trigger at its tile.
                BasicEvent e2 = new BasicEvent("Dynamite Explode", this.Transform.Position, "");
                CaveInGame.GameData.Event(e2);

                Event e = new Event("CameraShake");
                CaveInGame.GameData.Event(e);

                e = new Event("CaveQuake");
                CaveInGame.GameData.Event(e);

                CreateExplosionTrigger();
            }
            else
            {
                // An unlit stick removed without being touched sparks on the way out.
                if (!Touched)
                {
                    BasicEvent e = new BasicEvent("ItemSpark", this.Transform.Position, "");
                    CaveInGame.GameData.Event(e);
                }
            }

            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            // A touched or lit stick uses SkipDraw to switch to the flash render type instead of
            // being hidden. An untouched unlit stick is simply not drawn while SkipDraw is set.
            if (Touched || m_bLit)
            {
                Matrix renderMatrix = this.transform.Matrix;

                // Flash!
                if (!this.SkipDraw)
                {
                    renderer.AddRenderTask(RenderTypes.DynamiteStick, this.Desc, renderMatrix);
                }
                else
                {
                    renderer.AddRenderTask(RenderTypes.DynamiteStickFlash, this.Desc, renderMatrix);
                }
            }
            else
            {
                if (!this.SkipDraw)
                {
                    renderer.AddRenderTask(RenderTypes.DynamiteStick, this.Desc, this.transform.Matrix);
                }
            }

            base.Render(renderer);
        }

        #region Helpers

        internal void CreateExplosionTrigger()
        {
            // Explosion trigger at the stick's tile and floor height, with radius FullSize and
            // fParam3 2.0.
            EntityDesc trigger = new EntityDesc();
            trigger.type = EntityType.Trigger_Explosion;
            CaveInGame.GameData.CaveData.GetTilePosition(ref trigger.x, ref trigger.z, this.Transform.Position);
            trigger.y = 0;
            trigger.fParam1 = Behavior.FullSize;
            trigger.fParam2 = 1.0f;
            trigger.fParam3 = 2.0f;
            trigger.fParam4 = 1.0f;

            CaveInGame.GameData.CreateEntity(trigger);
        }

        internal void CreateDangerTrigger()
        {
            // Danger trigger at the same tile, created when the lit stick enters the world, to
            // cover the area before it explodes.
            EntityDesc trigger = new EntityDesc();
            trigger.type = EntityType.Trigger_Danger;
            CaveInGame.GameData.CaveData.GetTilePosition(ref trigger.x, ref trigger.z, this.Transform.Position);
            trigger.y = 0;
            // The danger area is four times the explosion trigger's radius.
            trigger.fParam1 = Behavior.FullSize * 4;
            trigger.fParam2 = 1.0f;
            trigger.fParam3 = 5.0f; // match with explosion trigger
            trigger.fParam4 = 1.0f;

            CaveInGame.GameData.CreateEntity(trigger);
        }

        #endregion
    };
}
