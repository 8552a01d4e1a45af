// The start: does the engine's part with its stand-in (stubs/Lycoris): loads the plug-in, builds a scene, ticks it.
using Lycoris.Backend;
using Lycoris.Backend.Render;
using Lycoris.Core;
using Lycoris.Core.Object;
using Lycoris.Physics.Bullet;
using Lycoris.Physics.Bullet.Colliders;
using Microsoft.Xna.Framework;
using System;

BulletPhysicsEngine physics = new();
Engine.Load(physics);
// The world is stepped only between Start and Stop; the tests check that ticks before Start leave
// the box at its height of 3.
physics.Start();

GameObject ground = new() { IsStatic = true };
ground.AddComponent(new BulletBoxCollider { Size = new Vector3(10, 1, 10) });
GameObject box = new();
box.Transform.Position = new Vector3(0, 3, 0);
box.AddComponent(new BulletBoxCollider2D { Size = new Size(1, 1) });
box.AddComponent(new BulletRigidBody2D { Mass = 1 });
ground.Start();
box.Start();

void Run(int ticks)
{
    for (int tick = 1; tick <= ticks; tick++)
    {
        Engine.Tick();
        if (tick % 60 == 0)
        {
            Console.WriteLine($"tick {tick}: box at {box.Transform.Position}");
        }
    }
}

// At one 1/60 s step per tick, 240 ticks are four simulated seconds, and one position is printed
// per second.
Run(240);
// The value of the assignment is printed, and from this point gravity pushes along +X instead of
// down.
Console.WriteLine($"gravity now {physics.Settings.Gravity = new Vector3(1, 0, 0)}");
Run(120);

Vector3 above = box.Transform.Position + 5 * Vector3.Up, below = above - 10 * Vector3.Up;
if (physics.Raycast(above, below, out var hit))
{
    Console.WriteLine($"ray down hits {hit.Collider.GetType().Name} at {hit.Point}");
}
// RaycastAll takes a direction, not an end point, so above + (below − above) ends the segment at
// below.
foreach (var each in physics.RaycastAll(above, below - above))
{
    Console.WriteLine($"ray down passes {each.Collider.GetType().Name} at {each.Point}");
}
// x=20 lies beyond the ground's half-width of 5, so this prints False.
Console.WriteLine($"ray at x=20 hits: {physics.Raycast(new Vector3(20, 5, 0), new Vector3(20, -5, 0), out _)}");

physics.Settings.Debug = true;
Engine.Tick();
// Each debug line adds two vertices.
Console.WriteLine($"debug lines drawn: {Frame.Vertices.Count / 2}");
physics.Stop();
