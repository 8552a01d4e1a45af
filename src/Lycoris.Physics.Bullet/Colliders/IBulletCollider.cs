/*
 * Contract the engine uses to register colliders; RigidBody is the key of its collider map.
 */
using Lycoris.Core.Object;

namespace Lycoris.Physics.Bullet.Colliders
{
    public interface IBulletCollider : Collider
    {
        CollisionShape CollisionShape { get; }
        RigidBody RigidBody { get; }
    }
}
