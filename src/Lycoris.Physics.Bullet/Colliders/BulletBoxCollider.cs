/*
 * Box collider whose Size setter builds a new Bullet box shape. The setter hands the shape to the
 * base collider, which marks the body for a bounding-box refresh.
 */
using Lycoris.Backend.Attributes;

namespace Lycoris.Physics.Bullet.Colliders
{
    [Mixin(typeof(BoxCollider))]
    [Serialized(SerializedFlags.Inherited | SerializedFlags.IgnoreRecursion)]
    public class BulletBoxCollider : BulletCollider, BoxCollider
    {
        private Vector3 size;

        [Serialized, ShowInUI]
        public Vector3 Size
        {
            get => size;
            set
            {
                // An unchanged size returns early, so no new shape is built.
                if (size == value)
                {
                    return;
                }

                size = value;
                CollisionShape = CreateCollisionShape();
            }
        }

        /// <summary>
        /// Bullet boxes take half extents, so Size (2,4,6) gives half extents 1, 2 and 3.
        /// </summary>
        protected override CollisionShape CreateCollisionShape() => new BoxShape(Size.X / 2, Size.Y / 2, Size.Z / 2);

        Transform Collider.Transform => base.Transform;
    }
}
