/*
 * 2D rigid-body component that drives the Bullet body owned by a BulletCollider found through
 * FindComponent, rather than creating its own. Awake finds the collider, and the collider's Awake
 * must have created the body before Start runs. Start sets the mass, wakes the body and
 * re-registers it. Velocities, moves and forces are mapped onto the XY plane with Z set to 0. Each
 * Update copies the simulated transform back into the Transform, so physics drives the object's
 * position.
 */
using Lycoris.Backend.Attributes;
using Lycoris.Core.Object;
using Lycoris.Physics.Bullet.Converter;
using Lycoris.Util;
using Vector3 = BulletSharp.Math.Vector3;

namespace Lycoris.Physics.Bullet.Colliders
{
    [Mixin(typeof(RigidBody2D))]
    public class BulletRigidBody2D : Component, RigidBody2D, IBulletCollider
    {
        private bool isDirty = false;
        private BulletCollider collider;
        private float mass;

        [Serialized, ShowInUI]
        public ColliderFlags ColliderFlags { get; set; }
        public CollisionShape CollisionShape { get => collider.CollisionShape; set => collider.CollisionShape = value; }
        /// <summary>
        /// Null until Awake has found a collider.
        /// </summary>
        public RigidBody RigidBody => collider?.RigidBody;

        [Serialized, ShowInUI]
        public float AngularDamping { get => RigidBody?.AngularDamping ?? 0; set => RigidBody?.SetDamping(RigidBody.LinearDamping, value); }

        public Vector2 Velocity
        {
            get
            {
                var v = RigidBody.LinearVelocity;
                // The Z component is dropped.
                return new(v.X, v.Y);
            }
            set
            {
                RigidBody.LinearVelocity = new Vector3(value.X, value.Y, 0);
                isDirty = true;
            }
        }

        public Vector2 AngularVelocity
        {
            get
            {
                var v = RigidBody.AngularVelocity;
                // As with Velocity, only X and Y are kept, and a set value gets Z 0.
                return new(v.X, v.Y);
            }
            set
            {
                RigidBody.AngularVelocity = new Vector3(value.X, value.Y, 0);
                isDirty = true;
            }
        }

        [Serialized, ShowInUI]
        public float Mass
        {
            get => mass;
            set
            {
                mass = value;

                // Mass set before a body exists is only stored; Start applies it later.
                if (RigidBody is null)
                {
                    return;
                }

                // Inertia is recalculated from the shape for the new mass, then the body is
                // re-registered through Update.
                RigidBody.SetMassProps(mass, RigidBody.CollisionShape.CalculateLocalInertia(mass));
                BulletPhysicsEngine.Instance.Update(this);
            }
        }

        protected override void Awake() => collider = FindComponent<BulletCollider>();

        protected override void Start()
        {
            RigidBody.SetMassProps(mass, RigidBody.CollisionShape.CalculateLocalInertia(mass));
            // Activating with true forces the body awake.
            RigidBody.Activate(true);
            BulletPhysicsEngine.Instance.Update(this);
        }

        public void Move(float x, float y)
        {
            RigidBody.Translate(new Vector3(x, y, 0));
            isDirty = true;
        }

        public void ApplyForce(Vector2 force, Vector2 origin = default)
        {
            RigidBody.ApplyForce(new Vector3(force.X, force.Y, 0), new Vector3(origin.X, origin.Y, 0));
            isDirty = true;
        }

        protected override void Update()
        {
            // Splits the body's world transform into scale, rotation and translation, which are
            // copied into the Transform.
            RigidBody.WorldTransform.C().Decompose(out var scale, out var rotation, out var translation);

            // The body is woken every frame.
            RigidBody.Activate(true);

            Transform.Position = translation;
            // The Transform takes Euler angles, so the quaternion is converted.
            Transform.Rotation = rotation.ToEulerAngles();
            Transform.Scale = scale;
        }

        Transform Collider.Transform => base.Transform;
    }
}
