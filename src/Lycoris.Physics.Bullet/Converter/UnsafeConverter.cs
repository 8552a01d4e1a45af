/*
 * Converts between XNA and BulletSharp vectors and matrices by reinterpreting one struct's bytes
 * as the other, with no field-by-field copy.
 */
namespace Lycoris.Physics.Bullet.Converter
{
    public static class UnsafeConverter
    {
        public static unsafe TR Cast<T, TR>(T input) where T : unmanaged where TR : unmanaged
        {
            // Reads a TR from the address of input, which gives correct results only when both
            // types share size and field layout.
            return *(TR*)&input;
        }

        public static BulletSharp.Math.Vector3 C(this Microsoft.Xna.Framework.Vector3 input) => Cast<Microsoft.Xna.Framework.Vector3, BulletSharp.Math.Vector3>(input);

        public static Microsoft.Xna.Framework.Vector3 C(this BulletSharp.Math.Vector3 input) => Cast<BulletSharp.Math.Vector3, Microsoft.Xna.Framework.Vector3>(input);

        public static BulletSharp.Math.Matrix C(this Microsoft.Xna.Framework.Matrix input) => Cast<Microsoft.Xna.Framework.Matrix, BulletSharp.Math.Matrix>(input);

        public static Microsoft.Xna.Framework.Matrix C(this BulletSharp.Math.Matrix input) => Cast<BulletSharp.Math.Matrix, Microsoft.Xna.Framework.Matrix>(input);
    }
}
