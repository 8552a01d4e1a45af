/*
 * Draws Bullet's debug geometry as colored line segments through the engine's basic shader.
 * DrawDebugWorld loads the draw camera's view and projection matrices into the shader, then asks
 * the world to draw. During that call Bullet invokes DrawLine and DrawContactPoint. Each one
 * builds a two-vertex buffer and issues a single line draw. The default mode requests wireframes
 * and bounding boxes. Text and warning callbacks are empty.
 */
using Lycoris.Backend.Platform.OpenGL.Enumeration;
using Lycoris.Backend.Render;
using Lycoris.Physics.Bullet.Converter;
using Vector3 = BulletSharp.Math.Vector3;

namespace Lycoris.Physics.Bullet
{
    public class BulletDebugDraw : DebugDraw
    {
        private readonly BasicShader basicShader = Engine.Graphics.Shaders.BasicShader;

        public override DebugDrawModes DebugMode { get; set; } = DebugDrawModes.DrawWireframe | DebugDrawModes.DrawAabb;

        public override void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color)
        {
            // Bullet's color components are passed through unchanged, and alpha is fixed at 255f.
            Color vertexColor = new(color.X, color.Y, color.Z, 255f);
            VertexPositionColor[] vertexData =
            [
                new VertexPositionColor(from.C(), vertexColor),
                new VertexPositionColor(to.C(), vertexColor)
            ];

            Frame.Shader = basicShader;
            // Every call creates a fresh vertex buffer holding just these two vertices.
            Frame.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, vertexData, 0, null, BufferUsage.None), 0);
            Frame.DrawElements(GLPrimitiveType.Lines, vertexData.Length, 0);
        }

        public override void DrawContactPoint(ref Vector3 pointOnB, ref Vector3 normalOnB, float distance, int lifeTime, ref Vector3 color)
        {
            Color vertexColor = new(color.X, color.Y, color.Z, 255f);
            // A contact is drawn from the contact point along its normal, so the segment length
            // equals the normal's length; a unit normal gives a one-unit line.
            VertexPositionColor[] vertexData =
            [
                new VertexPositionColor(pointOnB.C(), vertexColor),
                new VertexPositionColor((pointOnB + normalOnB).C(), vertexColor)
            ];

            Frame.Shader = basicShader;
            Frame.SetVertexBuffer(VBO.Create(VertexPositionColor.VertexDeclaration, vertexData, 0, null, BufferUsage.None), 0);
            Frame.DrawElements(GLPrimitiveType.Lines, vertexData.Length, 0);
        }

        public override void Draw3DText(ref Vector3 location, string textString)
        {
        }

        public void DrawDebugWorld(DynamicsWorld world)
        {
            // The matrices must be set before DebugDrawWorld, because every line drawn during that
            // call uses this shader.
            basicShader.View = Engine.Cameras.DrawCamera.ViewMatrix;
            basicShader.Projection = Engine.Cameras.DrawCamera.ProjectionMatrix;
            world.DebugDrawWorld();
        }

        public override void ReportErrorWarning(string warningString)
        {
        }
    }
}
