/*
 * Draws camera-facing quads for map objects and dust particles, and also converts between
 * structures and byte arrays and decodes map objects from packed 32-bit values. SpriteRender loads
 * its textures and builds two 6000-vertex arrays once in the constructor. Each Draw call then
 * rewrites only positions and colours in those arrays and draws them with the same
 * AlphaTestEffect. Both Draw overloads share VertexPCT, and each finishes its drawing before
 * returning, so one does not disturb the other. MapObject supplies the X, Y and T values that the
 * first Draw overload places on the track.
 */
namespace Car_Engine
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Every quad it draws is turned about the vertical axis so that it faces the camera's
    /// horizontal position, and it stands on the track surface at the height returned by the track.
    /// </summary>
    public class SpriteRender
    {
        private VertexBuffer Sprite;
        /// <summary>
        /// Holds 1000 quads of six vertices each, for trees. Texture coordinates are fixed in the
        /// constructor, and Draw overwrites only Position.
        /// </summary>
        private VertexPositionTexture[] VertexPT;
        /// <summary>
        /// Holds 1000 quads for both flags and particles. Texture coordinates stay fixed, while
        /// Position and Color are rewritten on each draw.
        /// </summary>
        private VertexPositionColorTexture[] VertexPCT;
        private Texture2D Tree;
        private Texture2D Flag;
        private Texture2D Dust;
        private GraphicsDevice GraphicsDevice;
        private AlphaTestEffect Effect;
        private Options Options;

        public SpriteRender(Options _Options, GraphicsDevice _GraphicsDevice, ContentManager _Content)
        {
            this.Options = _Options;

            GraphicsDevice = _GraphicsDevice;
            Flag = _Content.Load<Texture2D>("Flag");
            Tree = _Content.Load<Texture2D>("Tree");
            Dust = _Content.Load<Texture2D>("Dust");
            Effect = new AlphaTestEffect(GraphicsDevice);
            // Builds a unit quad in the plane x = 0, spanning y from -0.5 to 0.5 and z from 0 to
            // 1, as two triangles.
            VertexPositionTexture[] v = new VertexPositionTexture[6];
            var h = 0.5f;
            v[0] = new VertexPositionTexture(new Vector3(0f, -h, 0f), new Vector2(0f, 1f));
            v[1] = new VertexPositionTexture(new Vector3(0f, h, 0f), new Vector2(1f, 1f));
            v[2] = new VertexPositionTexture(new Vector3(0f, -h, 1f), new Vector2(0f, 0f));
            v[3] = new VertexPositionTexture(new Vector3(0f, -h, 1f), new Vector2(0f, 0f));
            v[4] = new VertexPositionTexture(new Vector3(0f, h, 1f), new Vector2(1f, 0f));
            v[5] = new VertexPositionTexture(new Vector3(0f, h, 0f), new Vector2(1f, 1f));
            Sprite = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), v.Length, BufferUsage.WriteOnly);
            Sprite.SetData(v);
            VertexPT = new VertexPositionTexture[6000];
            for (int i = 0; i < VertexPT.Length / 6; i++)
            {
                // Vertices 0 to 2 and 3 to 5 form the two triangles of a quad. V = 1 lies on the
                // bottom edge and V = 0 on the top, so the texture stands upright.
                VertexPT[(i * 6)] = new VertexPositionTexture(new Vector3(), new Vector2(0f, 1f));
                VertexPT[(i * 6) + 1] = new VertexPositionTexture(new Vector3(), new Vector2(1f, 1f));
                VertexPT[(i * 6) + 2] = new VertexPositionTexture(new Vector3(), new Vector2(0f, 0f));
                VertexPT[(i * 6) + 3] = new VertexPositionTexture(new Vector3(), new Vector2(0f, 0f));
                VertexPT[(i * 6) + 4] = new VertexPositionTexture(new Vector3(), new Vector2(1f, 0f));
                VertexPT[(i * 6) + 5] = new VertexPositionTexture(new Vector3(), new Vector2(1f, 1f));
            }
            VertexPCT = new VertexPositionColorTexture[6000];
            // Both arrays hold 6000 vertices, so this bound gives 1000 quads for VertexPCT as
            // well.
            for (int i = 0; i < VertexPT.Length / 6; i++)
            {
                VertexPCT[(i * 6)] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0f, 1f));
                VertexPCT[(i * 6) + 1] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1f, 1f));
                VertexPCT[(i * 6) + 2] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0f, 0f));
                VertexPCT[(i * 6) + 3] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0f, 0f));
                VertexPCT[(i * 6) + 4] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1f, 0f));
                VertexPCT[(i * 6) + 5] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1f, 1f));
            }
        }

        /// <summary>
        /// Builds tree and flag quads from the list, then draws them in two passes: untinted trees
        /// first, then flags tinted by vertex colour.
        /// </summary>
        public void Draw(System.Collections.Generic.List<MapObject> _Objects, Track _Track, Matrix _View, Matrix _Proj)
        {
            Effect.View = _View;
            Effect.Projection = _Proj;

            Effect.VertexColorEnabled = false;
            // Pixels are kept or dropped by comparing texture alpha with 100, so the cut-out parts
            // of the tree texture write no depth even though blending is opaque.
            Effect.ReferenceAlpha = 100;
            Effect.Texture = Tree;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            // Transforming the origin by the inverse view matrix gives the camera's position in
            // world space.
            Vector3 cam = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
            Vector3 scale = new Vector3(3, 3, 10);
            int ti = 0, fi = 0;
            foreach (var o in _Objects)
            {
                // Map coordinates are scaled to world units, and the height comes from the track
                // at that point.
                Vector3 pos = new Vector3(o.X, o.Y, 0) * _Track.MeterInPixel;
                pos.Z = _Track.GetHeigh(new Vector2(pos.X, pos.Y));
                // Dropping Z before normalising makes the quad turn only about the vertical axis.
                // Left is that direction rotated 90 degrees in the XY plane.
                var dir = pos - cam;
                dir.Z = 0;
                dir.Normalize();
                var left = new Vector2(-dir.Y, dir.X);
                // Types above 100 are drawn as trees, only when the MapObjects option is on. All
                // other types are coloured flags, which are always drawn. Each kind stops at the
                // 1000 quads that its array holds.
                if (o.T > 100)
                {
                    if (this.Options.MapObjects && ti * 6 < VertexPT.Length)
                    {
                        scale = new Vector3(3, 3, 10);
                        // With a unit left vector and scale (3, 3, 10), the quad is 6 units wide,
                        // centred on pos, and rises 10 units from the ground.
                        VertexPT[ti * 6].Position = new Vector3(-left, 0) * scale + pos;
                        VertexPT[ti * 6 + 1].Position = new Vector3(left, 0) * scale + pos;
                        VertexPT[ti * 6 + 2].Position = new Vector3(-left, 1) * scale + pos;
                        VertexPT[ti * 6 + 3].Position = new Vector3(-left, 1) * scale + pos;
                        VertexPT[ti * 6 + 4].Position = new Vector3(left, 1) * scale + pos;
                        VertexPT[ti * 6 + 5].Position = new Vector3(left, 0) * scale + pos;
                        ti++;
                    }
                }
                else if (fi * 6 < VertexPCT.Length)
                {
                    int type = o.T;
                    if (type == 2)
                        type = 1;
                    // Each type gets a fixed colour from its number. For example, type 1 gives
                    // (57, 210, 123), and type 2 is mapped to 1 first, so it gets the same colour.
                    Color c = new Color(type * 12345 % 256, type * 1234 % 256, type * 123 % 256);
                    // Flags are 22 units tall, against 10 for trees.
                    scale = new Vector3(3, 3, 22);
                    VertexPCT[fi * 6].Position = new Vector3(-left, 0) * scale + pos;
                    VertexPCT[fi * 6 + 1].Position = new Vector3(left, 0) * scale + pos;
                    VertexPCT[fi * 6 + 2].Position = new Vector3(-left, 1) * scale + pos;
                    VertexPCT[fi * 6 + 3].Position = new Vector3(-left, 1) * scale + pos;
                    VertexPCT[fi * 6 + 4].Position = new Vector3(left, 1) * scale + pos;
                    VertexPCT[fi * 6 + 5].Position = new Vector3(left, 0) * scale + pos;
                    VertexPCT[fi * 6].Color = c;
                    VertexPCT[fi * 6 + 1].Color = c;
                    VertexPCT[fi * 6 + 2].Color = c;
                    VertexPCT[fi * 6 + 3].Color = c;
                    VertexPCT[fi * 6 + 4].Color = c;
                    VertexPCT[fi * 6 + 5].Color = c;
                    fi++;
                }
            }
            // Effect settings take hold only when a pass is applied. Hence the second Apply, which
            // follows the switch to vertex colour and the flag texture.
            Effect.CurrentTechnique.Passes[0].Apply();
            if (ti != 0)
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, VertexPT, 0, ti * 2);
            Effect.VertexColorEnabled = true;
            Effect.Texture = Flag;
            Effect.CurrentTechnique.Passes[0].Apply();
            if (fi != 0)
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, VertexPCT, 0, fi * 2);
        }

        /// <summary>
        /// Draws one fading dust quad per particle, up to the capacity of VertexPCT.
        /// </summary>
        public void Draw(Particals _Particals, Track _Track, Matrix _View, Matrix _Proj)
        {
            Effect.View = _View;
            Effect.Projection = _Proj;

            Effect.VertexColorEnabled = true;
            // With a reference of 0, almost no pixels are dropped. Faded edges are instead
            // blended, and DepthRead tests depth without writing it, so overlapping particles do
            // not hide one another.
            Effect.ReferenceAlpha = 0;
            Effect.Texture = Dust;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            Vector3 cam = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));

            int i = 0;
            foreach (var p in _Particals.ParticalsList)
            {
                Vector3 pos = p.Position;
                // Quads grow with age. For example, Time 0.5 gives a size of 0.5 * 3 + 0.3 = 1.8.
                float scale = p.Time * 3f + 0.3f;
                // The colour fades linearly from white to transparent over the particle's life.
                // With LiveTime 2 and Time 0.5 the factor is 0.75.
                Color c = Color.White * ((p.LiveTime - p.Time) / p.LiveTime);

                // The stored Z is replaced by the track height, so particles always sit on the
                // surface.
                pos.Z = _Track.GetHeigh(new Vector2(pos.X, pos.Y));
                var dir = pos - cam;
                dir.Z = 0;
                dir.Normalize();
                var left = new Vector2(-dir.Y, dir.X);
                VertexPCT[i * 6].Position = new Vector3(-left, 0) * scale + pos;
                VertexPCT[i * 6 + 1].Position = new Vector3(left, 0) * scale + pos;
                VertexPCT[i * 6 + 2].Position = new Vector3(-left, 1) * scale + pos;
                VertexPCT[i * 6 + 3].Position = new Vector3(-left, 1) * scale + pos;
                VertexPCT[i * 6 + 4].Position = new Vector3(left, 1) * scale + pos;
                VertexPCT[i * 6 + 5].Position = new Vector3(left, 0) * scale + pos;
                VertexPCT[i * 6].Color = c;
                VertexPCT[i * 6 + 1].Color = c;
                VertexPCT[i * 6 + 2].Color = c;
                VertexPCT[i * 6 + 3].Color = c;
                VertexPCT[i * 6 + 4].Color = c;
                VertexPCT[i * 6 + 5].Color = c;
                // The loop stops once the quad just written fills the last slot, leaving i at 999.
                // With 2000 particles, slots 0 to 999 are written and 999 quads are drawn.
                if (i * 6 + 6 >= VertexPCT.Length)
                    break;
                i++;
            }

            Effect.CurrentTechnique.Passes[0].Apply();
            if (i != 0)
                GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, VertexPCT, 0, i * 2);
        }
    }

    /// <summary>
    /// Converts between structures and byte arrays through a temporary block of unmanaged memory.
    /// </summary>
    public static class StructManager
    {
        //сюда будет передаваться структура, а функция будет возвращать массив
        public static byte[] StructToArray(object _Struct)
        {
            //определяем необходимый размер памяти (в байтах), чтобы в дальнейшем запихнуть туда нашу структуру
            int size = Marshal.SizeOf(_Struct);
            //создаём массив байтов такого размера
            byte[] arrBytes = new byte[size];
            //выделяем под этот массив необходимое количество памяти, чтобы туда сохранить нашу структуру
            IntPtr ptr = Marshal.AllocHGlobal(size);
            //сохраняем нашу структуру в выделенную память
            Marshal.StructureToPtr(_Struct, ptr, false);
            //копируем весь массив в управляемый массив arrBytes
            Marshal.Copy(ptr, arrBytes, 0, size);
            //освобождаем выделенную под нашу структуру память
            Marshal.FreeHGlobal(ptr);
            //возвращаем полученный массив байт
            return arrBytes;
        }

        //теперь сделаем обратную операцию, сюда передаётся массив байт, а на выходе мы имеем структуру, которую необходимо сохранить
        public static object ArrayToStruct(byte[] _Data, Type _Type)
        {
            // Uses the whole array, from offset 0.
            return ArrayToStruct(_Data, 0, _Data.Length, _Type);
        }

        /// <summary>
        /// Reads a structure of _Type from part of a byte array. The result is boxed and must be
        /// cast by the caller.
        /// </summary>
        public static object ArrayToStruct(byte[] _Data, int _Start, int _Count, Type _Type)
        {
            //обратное выделение памяти
            // _Count bytes from _Start are copied into unmanaged memory. They must cover the
            // marshalled size of _Type, or PtrToStructure reads beyond the copied data.
            IntPtr ptr = Marshal.AllocHGlobal(_Count);
            // _Start plus _Count must lie within _Data, or Marshal.Copy throws.
            Marshal.Copy(_Data, _Start, ptr, _Count);
            object obj = Marshal.PtrToStructure(ptr, _Type);
            // The unmanaged block is freed once PtrToStructure has copied its contents into the
            // new object.
            Marshal.FreeHGlobal(ptr);
            return obj;
        }
    }

    /// <summary>
    /// Position and type of one object on the map, unpacked from four bytes.
    /// </summary>
    public class MapObject
    {
        public int X, Y;
        public byte T;

        /// <summary>
        /// Reads four bytes at _Start as a uint and splits it: the low 8 bits give T, the next 12
        /// give Y and the next 12 give X. For example, 5243139 gives T = 3, Y = 1 and X = 5.
        /// </summary>
        public MapObject(byte[] _Data, int _Start)
        {
            uint t = BitConverter.ToUInt32(_Data, _Start);
            T = (byte)(t % 256);
            t /= 256;
            // The modulus 4096 keeps Y, and likewise X, in the range 0 to 4095.
            Y = (int)(t % 4096);
            t /= 4096;
            X = (int)(t % 4096);
        }
    }
}
