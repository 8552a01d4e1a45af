global using BulletSharp;
global using BulletSharp.SoftBody;
global using Lycoris.Backend;
global using Lycoris.Core;
global using Lycoris.Core.Logger;
global using Lycoris.Discovery.Annotations;
global using Lycoris.Graphics.Shader;
global using Lycoris.Physics;
global using Lycoris.Physics.Bullet;
global using Lycoris.Pipeline.Serialization;
global using Microsoft.Xna.Framework;
global using Microsoft.Xna.Framework.Graphics;
global using Buffer = System.Buffer;

namespace Lycoris.Physics.Bullet
{
    public class GlobalUsings
    {
    }
}
