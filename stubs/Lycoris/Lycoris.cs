// Plain stand-in for the Lycoris engine (the host that loads the plug-in), not the engine: only what the plug-in uses.
using Lycoris.Backend;
using Lycoris.Backend.Platform.OpenGL.Enumeration;
using Lycoris.Core;
using Lycoris.Core.Object;
using Lycoris.Graphics.Shader;
using Lycoris.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lycoris.Core
{
    public class Transform
    {
        public Vector3 Position { get; set; }

        // Euler angles in radians: X pitch, Y yaw, Z roll.
        public Vector3 Rotation { get; set; }

        public Vector3 Scale { get; set; } = Vector3.One;

        public Matrix World => Matrix.CreateScale(Scale) * Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) * Matrix.CreateTranslation(Position);
    }

    public record struct Size(float Width, float Height);

    public static class DeltaTime
    {
        public static float FixedUpdateInterval => 1f / 60;
    }
}

namespace Lycoris.Core.Object
{
    public abstract class Component
    {
        public GameObject GameObject { get; internal set; }

        public Transform Transform => GameObject.Transform;

        public T FindComponent<T>() => GameObject.FindComponent<T>();

        protected internal virtual void Awake()
        {
        }

        protected internal virtual void Start()
        {
        }

        protected internal virtual void Update()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }
    }

    public class GameObject
    {
        private readonly List<Component> components = [];

        public GameObject() => Engine.GameObjects.Add(this);

        public bool IsStatic { get; set; }

        public Transform Transform { get; } = new();

        public T AddComponent<T>(T component) where T : Component
        {
            component.GameObject = this;
            components.Add(component);
            component.Awake();
            return component;
        }

        public T FindComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void Start() => components.ForEach(component => component.Start());

        public void Update() => components.ForEach(component => component.Update());

        public void Destroy()
        {
            components.ForEach(component => component.OnDestroy());
            Engine.GameObjects.Remove(this);
        }
    }
}

namespace Lycoris.Util
{
    public static class QuaternionExtensions
    {
        // The inverse of Transform.World's Matrix.CreateFromYawPitchRoll(Y, X, Z).
        public static Vector3 ToEulerAngles(this Quaternion q) => new(
            MathF.Asin(Math.Clamp(2 * (q.W * q.X - q.Y * q.Z), -1, 1)),
            MathF.Atan2(2 * (q.W * q.Y + q.X * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y)),
            MathF.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.X * q.X + q.Z * q.Z)));
    }
}

namespace Lycoris.Core.Logger
{
    public static class Logger
    {
        public static void Info(string message, params object[] args)
        {
            int next = 0;
            Console.WriteLine("[INFO] " + Regex.Replace(message, @"\{}", placeholder => next < args.Length ? $"{args[next++]}" : placeholder.Value));
        }
    }
}

namespace Lycoris.Backend.Attributes
{
    public class MixinAttribute(Type type) : Attribute
    {
        public Type Type { get; } = type;
    }
}

namespace Lycoris.Pipeline.Serialization
{
    [Flags]
    public enum SerializedFlags
    {
        None = 0,
        Inherited = 1,
        IgnoreRecursion = 2
    }

    public class SerializedAttribute(SerializedFlags flags = SerializedFlags.None) : Attribute
    {
        public SerializedFlags Flags { get; } = flags;
    }
}

namespace Lycoris.Discovery
{
    public enum PropertyHint
    {
        None,
        Link
    }
}

namespace Lycoris.Discovery.Annotations
{
    public class ShowInUIAttribute(PropertyHint hint = PropertyHint.None) : Attribute
    {
        public PropertyHint Hint { get; } = hint;
    }

    public class AllowUIUpdateAttribute : Attribute
    {
    }
}

namespace Lycoris.Backend
{
    public static class Engine
    {
        private static PhysicsEngine physics;

        public static List<GameObject> GameObjects { get; } = [];

        // Loads a physics engine into a new, empty scene.
        public static void Load(PhysicsEngine physicsEngine)
        {
            GameObjects.Clear();
            physics = physicsEngine;
            physics.Initialize();
        }

        public static void Tick()
        {
            physics.FixedUpdate();
            GameObjects.ToList().ForEach(gameObject => gameObject.Update());
            physics.Draw();
        }

        public static class Graphics
        {
            public static class Shaders
            {
                public static BasicShader BasicShader { get; } = new();
            }
        }

        public static class Cameras
        {
            public static Camera DrawCamera { get; } = new();
        }
    }

    public class Camera
    {
        public Matrix ViewMatrix { get; set; }

        public Matrix ProjectionMatrix { get; set; }
    }
}

namespace Lycoris.Graphics.Shader
{
    public class BasicShader
    {
        public Matrix View { get; set; }

        public Matrix Projection { get; set; }
    }
}

namespace Lycoris.Backend.Platform.OpenGL.Enumeration
{
    public enum GLPrimitiveType
    {
        Lines = 1
    }
}

namespace Lycoris.Backend.Render
{
    public record VBO(VertexPositionColor[] Vertices)
    {
        public static VBO Create(VertexDeclaration declaration, VertexPositionColor[] data, int offset, string name, BufferUsage usage) => new(data[offset..]);
    }

    public static class Frame
    {
        private static VBO vertexBuffer;

        public static BasicShader Shader { get; set; }

        // Every vertex drawn so far, for the caller to see.
        public static List<VertexPositionColor> Vertices { get; } = [];

        public static void SetVertexBuffer(VBO vbo, int slot) => vertexBuffer = vbo;

        public static void DrawElements(GLPrimitiveType type, int count, int offset) => Vertices.AddRange(vertexBuffer.Vertices[offset..(offset + count)]);
    }
}

namespace Lycoris.Physics
{
    public abstract class PhysicsEngine
    {
        public abstract PhysicsSettings Settings { get; }

        protected internal abstract void Initialize();

        public abstract void Start();

        public abstract void Stop();

        public abstract bool Raycast(Vector3 rayFrom, Vector3 rayTo, out RaycastHit hit);

        public abstract List<RaycastHit> RaycastAll(Vector3 raySourcePosition, Vector3 rayDirection);

        protected internal abstract void Draw();

        protected internal abstract void FixedUpdate();
    }

    public abstract class PhysicsSettings
    {
    }

    public interface Collider
    {
        Transform Transform { get; }
    }

    public interface BoxCollider : Collider
    {
    }

    public interface BoxCollider2D : Collider
    {
    }

    public interface RigidBody2D
    {
    }

    public record RaycastHit(Collider Collider, Vector3 Origin, Vector3 Point);

    [Flags]
    public enum ColliderFlags
    {
        None = 0,
        Dynamic = 1
    }
}
