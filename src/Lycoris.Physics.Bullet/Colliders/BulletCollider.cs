/*
 * Base for components that own a Bullet rigid body and keep it in step with their game object.
 * Awake builds the body from the subclass's shape and registers it with the engine. OnDestroy
 * unregisters and disposes the body. Each Update copies the world transform into dynamic bodies.
 * When the transform or shape changed, it asks the world to recompute the body's bounding box,
 * with IsDirty as the shared signal.
 */
using Lycoris.Core.Object;
using Lycoris.Discovery;
using Lycoris.Physics.Bullet.Converter;

namespace Lycoris.Physics.Bullet.Colliders
{
    [AllowUIUpdate]
    public abstract class BulletCollider : Component, IBulletCollider
    {
        internal bool IsDirty;
        private CollisionShape collisionShape;

        protected abstract CollisionShape CreateCollisionShape();

        public virtual float Mass { get; set; }

        public RigidBody RigidBody { get; protected internal set; }

        public CollisionShape CollisionShape
        {
            get => RigidBody?.CollisionShape;
            set
            {
                // Null shapes, the current shape and any change before Awake are ignored. A Size
                // set before Awake still takes effect, because Awake builds the shape from the
                // stored size.
                if (value is null || RigidBody is null || Equals(RigidBody.CollisionShape, value))
                {
                    return;
                }

                RigidBody.CollisionShape = value;
                IsDirty = true;
            }
        }

        [Serialized, ShowInUI(PropertyHint.Link)]
        public ColliderFlags ColliderFlags { get; set; }

        protected RigidBody CreateRigidBody(CollisionShape collisionShape = null, float? mass = null)
        {
            // Without an explicit mass, dynamic colliders use Mass and all others use 0.
            mass ??= HasColliderFlag(ColliderFlags.Dynamic) ? Mass : 0;

            MotionState motionState = new DefaultMotionState(Transform.World.C());
            // A passed shape takes precedence; otherwise the body's current shape is used.
            return new RigidBody(new RigidBodyConstructionInfo(mass.Value, motionState, collisionShape ?? CollisionShape));
        }

        protected override void Awake()
        {
            RigidBody = CreateRigidBody(CreateCollisionShape());
            BulletPhysicsEngine.Instance.Add(this);
        }

        protected override void OnDestroy()
        {
            BulletPhysicsEngine.Instance.Remove(this);
            // The body is disposed only after the engine has removed it from the world.
            RigidBody.Dispose();
            CollisionShape?.Dispose();
        }

        protected override void Update()
        {
            UpdateRigidBody();
        }

        protected virtual void UpdateRigidBody()
        {
            if (HasColliderFlag(ColliderFlags.Dynamic))
            {
                var worldTransform = Transform.World.C();
                // Only a changed transform is written, so unchanged frames cause no bounding-box
                // update.
                if (RigidBody.WorldTransform != worldTransform)
                {
                    RigidBody.WorldTransform = worldTransform;
                    IsDirty = true;
                }
            }
            if (IsDirty)
            {
                BulletPhysicsEngine.Instance.World.UpdateSingleAabb(RigidBody);
            }
            // Cleared every frame, so a change triggers one bounding-box refresh.
            IsDirty = false;
        }

        private bool HasColliderFlag(ColliderFlags flags)
        {
            var trueFlags = this.ColliderFlags;
            // Static game objects never count as dynamic, even when the Dynamic flag is set.
            if (GameObject.IsStatic)
                trueFlags &= ~ColliderFlags.Dynamic;

            return trueFlags.HasFlag(flags);
        }

        Transform Collider.Transform => base.Transform;
    }
}
