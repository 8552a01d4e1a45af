/*
 * Holds Bullet physics settings and records which ones changed. The engine's FixedUpdate checks
 * IsDirty and calls Apply to push changes into the world.
 */
using Lycoris.Physics.Bullet.Converter;
using Microsoft.Xna.Framework;
using System;

namespace Lycoris.Physics.Bullet
{
    public class BulletPhysicsSettings : PhysicsSettings
    {
        private DirtyFlags flags;

        public bool Debug { get; set; }

        public Vector3 Gravity
        {
            get => gravity;
            set
            {
                // The flag is raised only when the value actually differs.
                if (Gravity != value)
                {
                    flags |= DirtyFlags.Gravity;
                }

                gravity = value;
            }
        }

        /// <summary>
        /// Defaults to XNA's Vector3.Down, (0,-1,0).
        /// </summary>
        private Vector3 gravity = Vector3.Down;

        /// <summary>
        /// True while any flag bit is set.
        /// </summary>
        internal bool IsDirty => flags > 0;

        public void Apply(BulletPhysicsEngine physicsEngine)
        {
            if (flags.HasFlag(DirtyFlags.Gravity))
            {
                physicsEngine.World.Gravity = Gravity.C();
            }
        }

        [Flags]
        private enum DirtyFlags
        {
            None = 0,
            Gravity = 1 << 0
        }
    }
}
