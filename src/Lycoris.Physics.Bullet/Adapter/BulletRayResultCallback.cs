/*
 * Captures a Bullet ray hit and turns it into the engine's RaycastHit. Bullet's ray test calls
 * AddSingleResult for each candidate and then reads ClosestHitFraction. Each stored hit replaces
 * the previous one. ToHit then resolves the stored CollisionObject to its collider through the
 * engine's map.
 */
using Lycoris.Physics.Bullet.Converter;

namespace Lycoris.Physics.Bullet.Adapter
{
    public class BulletRayResultCallback : RayResultCallback
    {
        public Vector3 RayFromWorld { get; set; }
        public Vector3 RayToWorld { get; set; }

        public Vector3 HitNormalWorld { get; set; }

        public Vector3 HitPointWorld { get; set; }

        public BulletRayResultCallback(Vector3 rayFromWorld, Vector3 rayToWorld)
        {
            RayFromWorld = rayFromWorld;
            RayToWorld = rayToWorld;
        }

        public override float AddSingleResult(LocalRayResult rayResult, bool normalInWorldSpace)
        {
            ClosestHitFraction = rayResult.HitFraction;
            CollisionObject = rayResult.CollisionObject;

            // Normals already in world space pass through unchanged. Local normals are transformed
            // by the hit object's basis before conversion to the engine's vector type.
            HitNormalWorld = (normalInWorldSpace
                ? rayResult.HitNormalLocal
                : BulletSharp.Math.Vector3.TransformCoordinate(rayResult.HitNormalLocal, CollisionObject.WorldTransform.Basis)).C();

            // Interpolates between the ray ends at the hit fraction. For example, a ray from
            // (0,0,0) to (10,0,0) with fraction 0.3 gives (3,0,0).
            HitPointWorld = Vector3.Lerp(RayFromWorld, RayToWorld, rayResult.HitFraction);

            return rayResult.HitFraction;
        }

        /// <summary>
        /// Null proxies are refused before the base class applies its own filtering.
        /// </summary>
        public override bool NeedsCollision(BroadphaseProxy proxy0) => proxy0 != null && base.NeedsCollision(proxy0);

        /// <summary>
        /// Call only after a hit. GetCollider indexes a dictionary, so an object not registered
        /// with the engine throws.
        /// </summary>
        public RaycastHit ToHit() => new RaycastHit(BulletPhysicsEngine.Instance.GetCollider(CollisionObject), RayFromWorld, HitPointWorld);
    }
}
