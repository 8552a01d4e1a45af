/*
 * Flat box collider that builds a new Bullet 2D box shape from a width and height whenever Size
 * changes. The new shape is passed to the base collider.
 */
using Lycoris.Backend.Attributes;
using Lycoris.Discovery;

namespace Lycoris.Physics.Bullet.Colliders
{
    [Mixin(typeof(BoxCollider2D))]
    [Serialized(SerializedFlags.Inherited | SerializedFlags.IgnoreRecursion)]
    public class BulletBoxCollider2D : BulletCollider, BoxCollider2D
    {
        private Size size;

        [Serialized, ShowInUI(PropertyHint.Link)]
        public Size Size
        {
            get => size;
            set
            {
                // An equal size returns early, so no new shape is created.
                if (size == value)
                {
                    return;
                }

                size = value;
                CollisionShape = CreateCollisionShape();
            }
        }

        /// <summary>
        /// Width and height are halved into half extents with zero depth; for example, a 10 by 4
        /// size gives 5, 2 and 0.
        /// </summary>
        protected override CollisionShape CreateCollisionShape() => new Box2DShape(Size.Width / 2, Size.Height / 2, 0);

        Transform Collider.Transform => base.Transform;
    }
}
