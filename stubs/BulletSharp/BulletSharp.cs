// Replacement for BulletSharp over Debian's Bullet (through bulletshim.cpp): only what the plug-in uses.
using BulletSharp.Math;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static BulletSharp.Native;

namespace BulletSharp
{
    internal static class Native
    {
        internal const string Library = "bulletshim";
    }

    internal delegate int NeedsCollisionFn(int group, int mask);
    internal delegate float AddSingleResultFn(IntPtr collisionObject, ref Vector3 normal, float fraction, int normalInWorldSpace);
    internal delegate void DrawLineFn(ref Vector3 from, ref Vector3 to, ref Vector3 color);

    public abstract class CollisionConfiguration(IntPtr handle)
    {
        internal readonly IntPtr Handle = handle;
    }

    public class DefaultCollisionConfiguration() : CollisionConfiguration(bt_default_configuration())
    {
        [DllImport(Library)] static extern IntPtr bt_default_configuration();
    }

    public class CollisionDispatcher(CollisionConfiguration configuration)
    {
        internal readonly IntPtr Handle = bt_dispatcher(configuration.Handle);

        [DllImport(Library)] static extern IntPtr bt_dispatcher(IntPtr configuration);
    }

    public abstract class BroadphaseInterface(IntPtr handle)
    {
        internal readonly IntPtr Handle = handle;
    }

    public class DbvtBroadphase() : BroadphaseInterface(bt_dbvt_broadphase())
    {
        [DllImport(Library)] static extern IntPtr bt_dbvt_broadphase();
    }

    // Only ever passed as null: Bullet then makes its own solver.
    public abstract class ConstraintSolver;

    public abstract class DynamicsWorld(IntPtr handle) : IDisposable
    {
        internal readonly IntPtr Handle = handle;

        public DebugDraw DebugDrawer { get; set; }

        /// <summary>
        /// In this stub Gravity can only be set, while BulletSharp's DynamicsWorld.Gravity can also
        /// be read.
        /// </summary>
        public Vector3 Gravity
        {
            set => bt_world_set_gravity(Handle, value);
        }

        public void AddRigidBody(RigidBody body) => bt_world_add_body(Handle, body.Handle);

        public void RemoveRigidBody(RigidBody body) => bt_world_remove_body(Handle, body.Handle);

        public void UpdateSingleAabb(CollisionObject colObj) => bt_world_update_aabb(Handle, colObj.Handle);

        public int StepSimulation(float timeStep, int maxSubSteps, float fixedTimeStep) => bt_world_step(Handle, timeStep, maxSubSteps, fixedTimeStep);

        public void RayTest(Vector3 rayFromWorld, Vector3 rayToWorld, RayResultCallback resultCallback) =>
            bt_world_ray_test(Handle, rayFromWorld, rayToWorld, resultCallback.ClosestHitFraction,
                (group, mask) => resultCallback.NeedsCollision(new BroadphaseProxy(group, mask)) ? 1 : 0,
                (IntPtr collisionObject, ref Vector3 normal, float fraction, int normalInWorldSpace) =>
                {
                    resultCallback.AddSingleResult(new LocalRayResult(CollisionObject.Find(collisionObject), normal, fraction), normalInWorldSpace != 0);
                    return resultCallback.ClosestHitFraction;
                });

        /// <summary>
        /// With no DebugDrawer set, this stub throws a NullReferenceException when it reads
        /// DebugMode. Bullet's debugDrawWorld instead does nothing when there is no drawer.
        /// </summary>
        public void DebugDrawWorld() =>
            bt_world_debug_draw(Handle, (int)DebugDrawer.DebugMode,
                (ref Vector3 from, ref Vector3 to, ref Vector3 color) => DebugDrawer.DrawLine(ref from, ref to, ref color));

        public void Dispose() => bt_world_delete(Handle);

        [DllImport(Library)] static extern void bt_world_delete(IntPtr world);
        [DllImport(Library)] static extern void bt_world_set_gravity(IntPtr world, Vector3 gravity);
        [DllImport(Library)] static extern void bt_world_add_body(IntPtr world, IntPtr body);
        [DllImport(Library)] static extern void bt_world_remove_body(IntPtr world, IntPtr body);
        [DllImport(Library)] static extern void bt_world_update_aabb(IntPtr world, IntPtr collisionObject);
        [DllImport(Library)] static extern int bt_world_step(IntPtr world, float timeStep, int maxSubSteps, float fixedTimeStep);
        [DllImport(Library)] static extern void bt_world_ray_test(IntPtr world, Vector3 from, Vector3 to, float closestHitFraction, NeedsCollisionFn needs, AddSingleResultFn add);
        [DllImport(Library)] static extern void bt_world_debug_draw(IntPtr world, int mode, DrawLineFn line);
    }

    public class DiscreteDynamicsWorld : DynamicsWorld
    {
        public DiscreteDynamicsWorld(CollisionDispatcher dispatcher, BroadphaseInterface pairCache, ConstraintSolver constraintSolver, CollisionConfiguration collisionConfiguration)
            : base(bt_world(dispatcher.Handle, pairCache.Handle, collisionConfiguration.Handle))
        {
        }

        [DllImport(Library)] static extern IntPtr bt_world(IntPtr dispatcher, IntPtr broadphase, IntPtr configuration);
    }

    public class CollisionObject : IDisposable
    {
        // Each native object that Bullet hands back maps to its managed object.
        private static readonly Dictionary<IntPtr, CollisionObject> objects = [];
        internal readonly IntPtr Handle;

        internal CollisionObject(IntPtr handle) => objects[Handle = handle] = this;

        internal static CollisionObject Find(IntPtr handle) => objects[handle];

        public Matrix WorldTransform
        {
            get => bt_object_get_transform(Handle);
            set => bt_object_set_transform(Handle, value);
        }

        public void Dispose()
        {
            objects.Remove(Handle);
            bt_object_delete(Handle);
        }

        [DllImport(Library)] static extern Matrix bt_object_get_transform(IntPtr collisionObject);
        [DllImport(Library)] static extern void bt_object_set_transform(IntPtr collisionObject, Matrix matrix);
        [DllImport(Library)] static extern void bt_object_delete(IntPtr collisionObject);
    }

    public abstract class MotionState(IntPtr handle)
    {
        internal readonly IntPtr Handle = handle;
    }

    public class DefaultMotionState(Matrix startTrans) : MotionState(bt_motion_state(startTrans))
    {
        [DllImport(Library)] static extern IntPtr bt_motion_state(Matrix matrix);
    }

    public record RigidBodyConstructionInfo(float Mass, MotionState MotionState, CollisionShape CollisionShape);

    public class RigidBody(RigidBodyConstructionInfo constructionInfo)
        : CollisionObject(bt_rigid_body(constructionInfo.Mass, constructionInfo.MotionState.Handle, constructionInfo.CollisionShape.Handle))
    {
        private CollisionShape collisionShape = constructionInfo.CollisionShape;

        public CollisionShape CollisionShape
        {
            get => collisionShape;
            set => bt_body_set_shape(Handle, (collisionShape = value).Handle);
        }

        public Vector3 LinearVelocity
        {
            get => bt_body_get_linear_velocity(Handle);
            set => bt_body_set_linear_velocity(Handle, value);
        }

        public Vector3 AngularVelocity
        {
            get => bt_body_get_angular_velocity(Handle);
            set => bt_body_set_angular_velocity(Handle, value);
        }

        public float LinearDamping => bt_body_linear_damping(Handle);

        public float AngularDamping => bt_body_angular_damping(Handle);

        public void SetDamping(float linDamping, float angDamping) => bt_body_set_damping(Handle, linDamping, angDamping);

        public void SetMassProps(float mass, Vector3 inertia) => bt_body_set_mass_props(Handle, mass, inertia);

        public void Activate(bool forceActivation) => bt_body_activate(Handle, forceActivation ? 1 : 0);

        public void Translate(Vector3 v) => bt_body_translate(Handle, v);

        public void ApplyForce(Vector3 force, Vector3 relPos) => bt_body_apply_force(Handle, force, relPos);

        [DllImport(Library)] static extern IntPtr bt_rigid_body(float mass, IntPtr motionState, IntPtr shape);
        [DllImport(Library)] static extern void bt_body_set_shape(IntPtr body, IntPtr shape);
        [DllImport(Library)] static extern Vector3 bt_body_get_linear_velocity(IntPtr body);
        [DllImport(Library)] static extern void bt_body_set_linear_velocity(IntPtr body, Vector3 velocity);
        [DllImport(Library)] static extern Vector3 bt_body_get_angular_velocity(IntPtr body);
        [DllImport(Library)] static extern void bt_body_set_angular_velocity(IntPtr body, Vector3 velocity);
        [DllImport(Library)] static extern float bt_body_linear_damping(IntPtr body);
        [DllImport(Library)] static extern float bt_body_angular_damping(IntPtr body);
        [DllImport(Library)] static extern void bt_body_set_damping(IntPtr body, float linear, float angular);
        [DllImport(Library)] static extern void bt_body_set_mass_props(IntPtr body, float mass, Vector3 inertia);
        [DllImport(Library)] static extern void bt_body_activate(IntPtr body, int force);
        [DllImport(Library)] static extern void bt_body_translate(IntPtr body, Vector3 offset);
        [DllImport(Library)] static extern void bt_body_apply_force(IntPtr body, Vector3 force, Vector3 position);
    }

    public abstract class CollisionShape(IntPtr handle) : IDisposable
    {
        internal readonly IntPtr Handle = handle;

        public Vector3 CalculateLocalInertia(float mass) => bt_shape_inertia(Handle, mass);

        public void Dispose() => bt_shape_delete(Handle);

        [DllImport(Library)] static extern void bt_shape_delete(IntPtr shape);
        [DllImport(Library)] static extern Vector3 bt_shape_inertia(IntPtr shape, float mass);
    }

    public class BoxShape(float boxHalfExtentX, float boxHalfExtentY, float boxHalfExtentZ)
        : CollisionShape(bt_box_shape(new Vector3(boxHalfExtentX, boxHalfExtentY, boxHalfExtentZ)))
    {
        [DllImport(Library)] static extern IntPtr bt_box_shape(Vector3 halfExtents);
    }

    public class Box2DShape(float boxHalfExtentX, float boxHalfExtentY, float boxHalfExtentZ)
        : CollisionShape(bt_box2d_shape(new Vector3(boxHalfExtentX, boxHalfExtentY, boxHalfExtentZ)))
    {
        [DllImport(Library)] static extern IntPtr bt_box2d_shape(Vector3 halfExtents);
    }

    public record BroadphaseProxy(int CollisionFilterGroup, int CollisionFilterMask);

    public record LocalRayResult(CollisionObject CollisionObject, Vector3 HitNormalLocal, float HitFraction);

    public abstract class RayResultCallback
    {
        public float ClosestHitFraction { get; set; } = 1;
        public CollisionObject CollisionObject { get; set; }
        public int CollisionFilterGroup { get; set; } = 1;
        public int CollisionFilterMask { get; set; } = -1;
        public bool HasHit => CollisionObject != null;

        public abstract float AddSingleResult(LocalRayResult rayResult, bool normalInWorldSpace);

        public virtual bool NeedsCollision(BroadphaseProxy proxy0) =>
            (proxy0.CollisionFilterGroup & CollisionFilterMask) != 0 && (CollisionFilterGroup & proxy0.CollisionFilterMask) != 0;
    }

    public class AllHitsRayResultCallback(Vector3 rayFromWorld, Vector3 rayToWorld) : RayResultCallback
    {
        public List<CollisionObject> CollisionObjects { get; } = [];
        public List<Vector3> HitPointWorld { get; } = [];

        /// <summary>
        /// Unlike Bullet's AllHitsRayResultCallback, this one never sets CollisionObject, so HasHit
        /// stays false even after hits. It also ignores normalInWorldSpace and keeps no hit
        /// fractions or world normals. Each point is found by interpolating the segment, so a
        /// fraction of 0.25 on a ray from y=9 to y=-9 gives y=4.5.
        /// </summary>
        public override float AddSingleResult(LocalRayResult rayResult, bool normalInWorldSpace)
        {
            float t = rayResult.HitFraction;
            CollisionObjects.Add(rayResult.CollisionObject);
            HitPointWorld.Add(new Vector3(
                rayFromWorld.X + (rayToWorld.X - rayFromWorld.X) * t,
                rayFromWorld.Y + (rayToWorld.Y - rayFromWorld.Y) * t,
                rayFromWorld.Z + (rayToWorld.Z - rayFromWorld.Z) * t));

            return ClosestHitFraction;
        }
    }

    /// <summary>
    /// Only two of Bullet's debug-draw flags are defined here, with the same values as Bullet's
    /// DBG_DrawWireframe and DBG_DrawAabb.
    /// </summary>
    [Flags]
    public enum DebugDrawModes
    {
        DrawWireframe = 1,
        DrawAabb = 2
    }

    public abstract class DebugDraw
    {
        public abstract DebugDrawModes DebugMode { get; set; }

        public abstract void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color);

        public abstract void DrawContactPoint(ref Vector3 pointOnB, ref Vector3 normalOnB, float distance, int lifeTime, ref Vector3 color);

        public abstract void Draw3DText(ref Vector3 location, string textString);

        public abstract void ReportErrorWarning(string warningString);
    }
}

namespace BulletSharp.SoftBody
{
    // Only lets the plug-in's `global using BulletSharp.SoftBody;` stand.
    public static class SoftBodyNamespace
    {
    }
}

namespace BulletSharp.Math
{
    /// <summary>
    /// Only addition and TransformCoordinate exist on this Vector3, while BulletSharp's Vector3 has
    /// many more operators and methods.
    /// </summary>
    public record struct Vector3(float X, float Y, float Z)
    {
        public static Vector3 operator +(Vector3 left, Vector3 right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Vector3 TransformCoordinate(Vector3 coordinate, Matrix transform)
        {
            var (x, y, z) = coordinate;
            float w = x * transform.M14 + y * transform.M24 + z * transform.M34 + transform.M44;

            return new(
                (x * transform.M11 + y * transform.M21 + z * transform.M31 + transform.M41) / w,
                (x * transform.M12 + y * transform.M22 + z * transform.M32 + transform.M42) / w,
                (x * transform.M13 + y * transform.M23 + z * transform.M33 + transform.M43) / w);
        }
    }

    // Row-major with the translation in M41..M43: the memory layout of Bullet's OpenGL matrix. Compared by value.
    public record struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public readonly Matrix Basis => this with { M41 = 0, M42 = 0, M43 = 0 };

        // A record would print Basis, and its Basis, and so on.
        public override readonly string ToString() => GetType().FullName;
    }
}
