/*
 * Drives the Bullet physics plug-in through the engine's static Engine, Frame and camera state.
 * xUnit builds a new instance for each test, so the constructor reloads the engine with a fresh
 * BulletPhysicsEngine and an empty scene. It then adds a static 10×1×10 ground at the origin and a
 * flat 1×1 box at height 3 with a mass-1 2D rigid body; only the box is started. The expected
 * numbers assume one 1/60 s step per Engine.Tick and a downward gravity of 1. After n steps, a
 * falling body has dropped n(n+1)/2 units of 1/3600 and moves at n/60.
 */
using Lycoris.Backend;
using Lycoris.Backend.Render;
using Lycoris.Core;
using Lycoris.Core.Object;
using Lycoris.Physics.Bullet.Colliders;
using Microsoft.Xna.Framework;
using System.Linq;
using Xunit;

namespace Lycoris.Physics.Bullet.Tests
{
    public class BulletPhysicsTests
    {
        private readonly BulletPhysicsEngine physics = new();
        private readonly GameObject ground;
        private readonly GameObject box;
        private readonly BulletRigidBody2D body;

        public BulletPhysicsTests()
        {
            Engine.Load(physics);
            ground = new GameObject { IsStatic = true };
            ground.AddComponent(new BulletBoxCollider { Size = new Vector3(10, 1, 10) });
            box = new GameObject();
            box.Transform.Position = new Vector3(0, 3, 0);
            box.AddComponent(new BulletBoxCollider2D { Size = new Size(1, 1) });
            body = box.AddComponent(new BulletRigidBody2D { Mass = 1 });
            box.Start();
        }

        private static void Tick(int ticks) => Enumerable.Range(0, ticks).ToList().ForEach(_ => Engine.Tick());

        private static void Near(Vector3 expected, Vector3 actual) => Assert.InRange(Vector3.Distance(expected, actual), 0, 0.001f);

        /// <summary>
        /// Casts from y=9 down to y=-9 at the given x, in the z=0 plane where the box lies.
        /// </summary>
        private bool RayDownHits(float x, out RaycastHit hit) => physics.Raycast(new Vector3(x, 9, 0), new Vector3(x, -9, 0), out hit);

        [Fact]
        public void EngineStepsTheWorldOnlyBetweenStartAndStop()
        {
            Tick(30);
            Assert.Equal(3, box.Transform.Position.Y);
            physics.Start();
            Tick(30);
            physics.Stop();
            Tick(30);
            // 30 steps fall 30·31/2 = 465 units of 1/3600, and the 30 ticks after Stop add
            // nothing.
            Assert.Equal(3 - 465 / 3600f, box.Transform.Position.Y, 3);
            physics.Start();
            Tick(1);
            // One more step adds 31/3600, which gives 496. This shows the velocity gained before
            // Stop was kept.
            Assert.Equal(3 - 496 / 3600f, box.Transform.Position.Y, 3);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BoxColliderFollowsItsTransformUnlessStaticTakesItsSizeAndLeavesWhenDestroyed(bool isStatic)
        {
            GameObject wall = new() { IsStatic = isStatic };
            var collider = wall.AddComponent(new BulletBoxCollider { Size = Vector3.One, ColliderFlags = ColliderFlags.Dynamic });
            wall.Transform.Position = new Vector3(3, 2, 0);
            collider.Size = new Vector3(1, 3, 1);
            Tick(1);
            Assert.True(RayDownHits(3, out RaycastHit hit));
            // A moving collider now sits at y=2 with half-height 1.5, so its top is at 3.5. A
            // static one keeps the pose it had when added, so the ray at x=3 passes it and meets
            // the ground's top at 0.5.
            Assert.Equal(isStatic ? 0.5f : 3.5f, hit.Point.Y, 3);
            wall.Destroy();
            // The ray still hits something after Destroy, but now it is the ground, which shows
            // the collider left the world.
            Assert.True(RayDownHits(3, out hit) && hit.Collider != collider);
        }

        [Fact]
        public void RigidBody2DFallsToRestAndIsMovedByVelocityMoveAndForce()
        {
            physics.Start();
            Tick(300);
            // The box's center rests at 1, which is the ground's top at 0.5 plus the box's
            // half-height of 0.5.
            Assert.Equal(1, box.Transform.Position.Y, 2);
            physics.Settings.Gravity = Vector3.Zero;
            body.Move(0, 2);
            body.Velocity = new Vector2(1, 0);
            body.ApplyForce(new Vector2(0, 60));
            Tick(30);
            Near(new Vector3(1, 1, 0), new Vector3(body.Velocity, 0));
            // Move lifts the box from 1 to 3. The force acts for a single step, adding 60 × 1/60 =
            // 1 upward, and 30 steps at (1, 1) then move the box 0.5 along each axis.
            Near(new Vector3(0.5f, 3.5f, 0), box.Transform.Position);
        }

        // Until it is stepped, the flat box's bounds have no thickness and a ray in its plane misses them.
        [Fact]
        public void RaycastHitsTheClosestBodyOrNothing()
        {
            physics.Start();
            Tick(300);
            Assert.True(RayDownHits(0, out RaycastHit hit));
            // The box's top at 1.5 is nearer the start at y=9 than the ground's top at 0.5, and
            // Origin reports where the ray starts.
            Assert.Equal((body, new Vector3(0, 9, 0), 1.5f), (hit.Collider, hit.Origin, float.Round(hit.Point.Y, 2)));
            Assert.False(RayDownHits(20, out hit));
            Assert.Null(hit);
        }

        [Fact]
        public void RaycastAllReturnsEveryBodyOnTheSegment()
        {
            physics.Start();
            Tick(300);
            // Direction (0,-18,0) covers the same y=9 to y=-9 segment as RayDownHits. Sorted
            // upward, the hits are the ground's top at 0.5 and then the box's top at 1.5.
            var hits = physics.RaycastAll(new Vector3(0, 9, 0), new Vector3(0, -18, 0)).OrderBy(hit => hit.Point.Y);
            Assert.Equal([ground.FindComponent<BulletBoxCollider>(), body], hits.Select(hit => hit.Collider));
            Assert.Equal([0.5f, 1.5f], hits.Select(hit => float.Round(hit.Point.Y, 2)));
            // Pointing up from y=9, this segment ends at y=10 and meets nothing.
            Assert.Empty(physics.RaycastAll(new Vector3(0, 9, 0), Vector3.Up));
        }

        [Fact]
        public void NewGravityTurnsAFallingBodyAtTheNextFixedUpdate()
        {
            physics.Start();
            Tick(30);
            physics.Settings.Gravity = new Vector3(1, 0, 0);
            Tick(30);
            // 30 falling steps give a vertical velocity of -30/60 = -0.5. The next 30 steps under
            // gravity (1,0,0) add 0.5 to the X velocity and leave the vertical velocity unchanged.
            Near(new Vector3(0.5f, -0.5f, 0), new Vector3(body.Velocity, 0));
        }

        [Fact]
        public void DebugDrawSendsTheWorldAsLinePairsOnlyWhenOn()
        {
            Frame.Vertices.Clear();
            Engine.Tick();
            Assert.Empty(Frame.Vertices);
            physics.Settings.Debug = true;
            Engine.Cameras.DrawCamera.ViewMatrix = Matrix.CreateTranslation(1, 2, 3);
            Engine.Tick();
            // (5, 0.5, 5) is a corner of the ground box, whose half extents are 5, 0.5 and 5.
            Assert.Contains(Frame.Vertices, vertex => Vector3.Distance(vertex.Position, new Vector3(5, 0.5f, 5)) < 0.001f);
            Assert.Equal(Engine.Cameras.DrawCamera.ViewMatrix, Frame.Shader.View);
        }
    }
}
