using Lycoris.Backend;
using Lycoris.Core;
using Lycoris.Core.Object;
using Lycoris.Physics.Bullet.Colliders;
using Microsoft.Xna.Framework;
using System.Linq;
using Xunit;

namespace Lycoris.Physics.Bullet.Tests
{
    public class JobTests
    {
        private readonly BulletPhysicsEngine physics = new();
        private readonly GameObject ground;
        private readonly GameObject box;
        private readonly BulletRigidBody2D body;

        public JobTests()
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
            Assert.Equal(3 - 465 / 3600f, box.Transform.Position.Y, 3);
            Assert.False(RayDownHits(3, out _));
        }
    }
}
