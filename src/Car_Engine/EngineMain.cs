/*
 * Holds the loaded track, the race cars and the followed car. On each Update it advances only what
 * the public flags turn on: touch controls and physics, the race manager, replay playback,
 * particles, wheel dust and traces, and the camera, in that order. Draw rebuilds the projection,
 * then, when DrawTrack is set, draws sky, terrain, optional ground reflections, cars, map sprites,
 * traces and particles, and restores default render states; the mini-map, info text and touch
 * controls come last. LoadTrack must run before LoadCar, which steps the new car on Track, and the
 * camera and info text read LookAtCar without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Car_Engine
{
    /// <summary>
    /// Loads tracks and cars, runs the race as the per-frame flags allow, and draws it.
    /// </summary>
    public class EngineMain
    {
        public Options Options = new Options();
        public Tracks Tracks = new Tracks();
        public Cars Cars = new Cars();
        public Track Track;
        /// <summary>
        /// Every car in this list is updated, checked for sliding wheels, reflected and drawn;
        /// LoadCar only appends, so a new race needs a fresh or cleared list.
        /// </summary>
        public List<Car> RaceCars = new List<Car>();
        public Car LookAtCar;
        public RaceManager RaceManager;
        /// <summary>
        /// Recorded frames played per Update; a fraction carries over in ReplayFrames, so 0.5 plays
        /// one recorded frame every second Update.
        /// </summary>
        public float ReplaySpeed = 1;
        float ReplayFrames;

        /// <summary>
        /// All flags start false, so Update and Draw do almost nothing until the caller sets them.
        /// </summary>
        public bool UpdatePhysics, UpdateRaceManager, UpdateFromReplay, UpdateParticals, UpdateCamera;
        public bool CameraTrackLook, ProjCarSelectMod;
        public bool DrawTrack, DrawCarSpeedTime, DrawMiniMap, DrawCarControls;
        /// <summary>
        /// Read by UpdateCameraView; any value other than 1 to 5 gives the view from behind.
        /// </summary>
        public int CameraMod;

        /// <summary>
        /// View is written only by UpdateCameraView; Draw recomputes Proj on every call.
        /// </summary>
        public Matrix View = Matrix.Identity, Proj = Matrix.Identity;
        public CarControls CarControls;
        public Particals Particals = new Particals();

        GraphicsDevice GraphicsDevice;
        ContentManager Content;
        SpriteBatch SpriteBatch;
        Texture2D Pixel;
        SpriteFont Font;
        Model CarModel, WheelModel;
        Sky Sky;
        SpriteRender SpriteRender;
        BasicEffect Effect;

        // The terrain mesh and what it was built for; it is rebuilt when one of these changes.
        VertexBuffer TerrainVertices;
        IndexBuffer TerrainIndices;
        /// <summary>
        /// Vertex counts across and down the built mesh, and how many rows of quads one 16-bit
        /// index block covers.
        /// </summary>
        int TerrainColumns, TerrainRows, BlockRows;
        Track TerrainTrack;
        int TerrainStep;
        bool TerrainTextured;
        /// <summary>
        /// CPU copy of the track's colour map, filled by LoadTrack and read by BuildTerrain for
        /// vertex colours.
        /// </summary>
        Color[] ColorData;

        /// <summary>
        /// Grows on every camera update whatever the mode; only the orbit views read it.
        /// </summary>
        float CameraAngle;
        /// <summary>
        /// Kept between frames so the trackside eye stays put until the car is more than 60 m from
        /// it.
        /// </summary>
        Vector3 TracksideCamera;

        // Wheel traces: a ring of quads, and the last trace point of each sliding wheel.
        VertexPositionColor[] Traces = new VertexPositionColor[6 * 1500];
        /// <summary>
        /// TraceNext is the ring slot for the next quad and TraceCount the number of filled slots,
        /// at most 1500.
        /// </summary>
        int TraceNext, TraceCount;
        /// <summary>
        /// A wheel has an entry only while it slides on the ground; dropping it when the slide ends
        /// makes the next slide start a new trace instead of joining the old one.
        /// </summary>
        Dictionary<Wheel, Vector3> TraceFrom = new Dictionary<Wheel, Vector3>();

        // Mixes a fifth of the drawn colour into the screen, for the mirror image in the ground.
        BlendState Faint = new BlendState
        {
            ColorSourceBlend = Blend.BlendFactor, AlphaSourceBlend = Blend.BlendFactor,
            ColorDestinationBlend = Blend.InverseBlendFactor, AlphaDestinationBlend = Blend.InverseBlendFactor,
            BlendFactor = new Color(50, 50, 50, 50)
        };

        /// <summary>
        /// Field initialisers run before this body, so SpriteRender gets the same Options instance
        /// that the rest of the engine reads. The car and wheel models loaded here are shared by
        /// every Car that LoadCar makes.
        /// </summary>
        public EngineMain(GraphicsDevice _GraphicsDevice, ContentManager _Content, SpriteBatch _SpriteBatch, Texture2D _Pixel)
        {
            GraphicsDevice = _GraphicsDevice;
            Content = _Content;
            SpriteBatch = _SpriteBatch;
            Pixel = _Pixel;
            Font = Content.Load<SpriteFont>("Font");
            CarModel = Content.Load<Model>("Car");
            WheelModel = Content.Load<Model>("Wheel");
            Sky = new Sky(SpriteBatch, Content);
            SpriteRender = new SpriteRender(Options, GraphicsDevice, Content);
            CarControls = new CarControls(GraphicsDevice, SpriteBatch, Pixel, Content.Load<Texture2D>("SteeringWheel"), this);
            Effect = new BasicEffect(GraphicsDevice);
        }

        /// <summary>
        /// Copies the whole file under the Content folder, opened through TitleContainer, into a
        /// byte array; the using block closes the stream even if the copy throws.
        /// </summary>
        static byte[] ReadAll(string _Name)
        {
            using (Stream S = TitleContainer.OpenStream(Path.Combine("Content", _Name)))
            {
                MemoryStream M = new MemoryStream();
                S.CopyTo(M);
                return M.ToArray();
            }
        }

        /// <summary>
        /// Loads track n (heights, colour map, map objects, gates, sun, scale) into Track.
        /// </summary>
        public void LoadTrack(int _N)
        {
            Track = Tracks.Load(_N, Content);
            // Sized to the full texture so GetData can fill the whole array.
            ColorData = new Color[Track.ColorMap.Width * Track.ColorMap.Height];
            Track.ColorMap.GetData(ColorData);
            // Traces, slide start points and particles lie on the old track, so they are cleared
            // with it.
            TraceCount = TraceNext = 0;
            TraceFrom.Clear();
            Particals.ParticalsList.Clear();
        }

        /// <summary>
        /// Makes car n from its car file and the shared models, and adds it to RaceCars.
        /// </summary>
        public Car LoadCar(int _N)
        {
            // For example, _N = 2 reads Content/Car2.car.
            Car Car = new Car(CarModel, WheelModel, ReadAll("Car" + _N + ".car"));
            // The option is copied once, so changing Options.TractionControl later leaves cars
            // that are already loaded as they were.
            Car.Physics.TractionControl = Options.TractionControl;
            // One step on the track sets the wheel lists and the drive type that the menus show.
            Car.Physics.Update(Track, 1 / 60f);
            RaceCars.Add(Car);
            return Car;
        }

        public void Update(float _Dt)
        {
            // Controls come before physics; replay comes after physics; UpdateWheels then sees
            // this frame's positions; the camera comes last so it frames the car where it ended
            // up.
            if (UpdatePhysics)
            {
                CarControls.Update(LookAtCar, TouchPanel.GetState());
                for (int i = 0; i < RaceCars.Count; i++)
                    RaceCars[i].Update(Track, _Dt);
            }
            if (UpdateRaceManager)
                RaceManager.Update(_Dt);
            if (UpdateFromReplay)
            {
                // Each frame plays ReplaySpeed recorded frames, each of a frame's time.
                ReplayFrames += ReplaySpeed;
                // With ReplaySpeed 1.5, the first frame reaches 1.5, plays one recorded frame and
                // keeps 0.5; the next reaches 2.0 and plays two. A speed of zero or below never
                // plays a frame.
                for (; ReplayFrames >= 1; ReplayFrames--)
                    for (int i = 0; i < RaceCars.Count; i++)
                        RaceCars[i].UpdateReplay(Track, _Dt);
            }
            if (UpdateParticals)
                Particals.Update(_Dt);
            // Dust and traces follow the wheels whether the cars are driven or replayed.
            if (UpdatePhysics || UpdateFromReplay)
                UpdateWheels();
            if (UpdateCamera)
                UpdateCameraView(_Dt);
        }

        /// <summary>
        /// Every metre that a wheel slides on the ground leaves a puff of dust (with
        /// UpdateParticals and Options.Particals) and a piece of trace (with Options.DrawWheelsTrace).
        /// </summary>
        void UpdateWheels()
        {
            foreach (Car C in RaceCars)
                for (int i = 0; i < C.Physics.Wheels.Count; i++)
                {
                    Wheel W = C.Physics.Wheels[i];
                    Vector3 P = C.Physics.GetWheelPosition3D(i), From;
                    // The point sits 0.1 m above the terrain so the dust and trace quads are not
                    // buried in the ground mesh.
                    P.Z = Track.GetHeigh(new Vector2(P.X, P.Y)) + 0.1f;
                    // A wheel flagged Frame or Fly, or one with neither Skid nor SkidTangent, ends
                    // its slide.
                    if (W.Frame || W.Fly || !(W.Skid || W.SkidTangent))
                        TraceFrom.Remove(W);
                    else if (!TraceFrom.TryGetValue(W, out From))
                        TraceFrom[W] = P;
                    else if (Vector3.Distance(From, P) > 1)
                    {
                        if (UpdateParticals && Options.Particals)
                            Particals.AddPartical(new Particals.Partical(P, C.Physics.Velocity * 0.3f + Vector3.UnitZ));
                        if (Options.DrawWheelsTrace)
                            AddTrace(From, P, W.R);
                        // The next piece starts where this one ended, so the pieces join into a
                        // line.
                        TraceFrom[W] = P;
                    }
                }
        }

        void AddTrace(Vector3 _From, Vector3 _To, float _Width)
        {
            // Side lies on the ground plane, at right angles to the segment, half the width long.
            // Two triangles, (From-Side, From+Side, To-Side) and (To-Side, From+Side, To+Side),
            // make the quad; the colour is black at alpha 90.
            Vector3 Side = Vector3.Normalize(Vector3.Cross(_To - _From, Vector3.UnitZ)) * _Width * 0.5f;
            Vector3[] Q = { _From - Side, _From + Side, _To - Side, _To - Side, _From + Side, _To + Side };
            for (int i = 0; i < 6; i++)
                Traces[TraceNext * 6 + i] = new VertexPositionColor(Q[i], new Color(0, 0, 0, 90));
            // Slot 1499 wraps to 0, so once the ring is full the oldest piece is overwritten.
            TraceNext = (TraceNext + 1) % (Traces.Length / 6);
            // Draw renders TraceCount * 2 triangles from the start of the array, which covers the
            // whole ring once it is full.
            TraceCount = Math.Min(TraceCount + 1, Traces.Length / 6);
        }

        /// <summary>
        /// Places the camera by CameraMod: 0 behind, 1 bonnet, 2 trackside, 3 above, 4 side,
        /// 5 orbit; CameraTrackLook turns it slowly round the car for the menus.
        /// </summary>
        void UpdateCameraView(float _Dt)
        {
            CarPhysics P = LookAtCar.Physics;
            Vector3 Target = P.Position + Vector3.UnitZ;
            // The flattened heading keeps the behind, side, trackside and top views level when the
            // car pitches or rolls.
            Vector3 Dir = new Vector3(P.CarDirection.X, P.CarDirection.Y, 0);
            Dir.Normalize();
            // Dir turned 90 degrees anticlockwise about Z; for example, Dir (1,0,0) gives Left
            // (0,1,0).
            Vector3 Left = new Vector3(-Dir.Y, Dir.X, 0);
            Vector3 Up = Vector3.UnitZ;
            // Turns at 0.2 rad/s in the menus and 0.5 rad/s otherwise.
            CameraAngle += _Dt * (CameraTrackLook ? 0.2f : 0.5f);
            Vector3 Orbit = new Vector3((float)Math.Cos(CameraAngle), (float)Math.Sin(CameraAngle), 0);
            Vector3 Eye;
            // CameraTrackLook overrides CameraMod with the menu orbit, -1.
            int Mod = CameraTrackLook ? -1 : CameraMod;
            switch (Mod)
            {
                case -1:
                    Eye = P.Position + Orbit * 14 + Vector3.UnitZ * 6;
                    break;
                case 1:
                    // The bonnet view uses the car's own axes, and its Up is the car's up vector,
                    // so the picture rolls and pitches with the car.
                    Eye = P.Position + P.CarDirection * 0.5f + P.CarUpVector * 1.2f;
                    Target = Eye + P.CarDirection * 10;
                    Up = P.CarUpVector;
                    break;
                case 2:
                    // A point beside the road ahead, moved on once the car is far from it.
                    if (Vector3.Distance(TracksideCamera, P.Position) > 60)
                        TracksideCamera = P.Position + Dir * 40 + Left * 10;
                    Eye = TracksideCamera + Vector3.UnitZ * 3;
                    break;
                case 3:
                    Eye = P.Position + Vector3.UnitZ * 40;
                    // The eye looks straight down, so UnitZ cannot serve as Up; the heading does,
                    // which puts the car's front toward the top of the screen.
                    Up = Dir;
                    break;
                case 4:
                    Eye = P.Position + Left * 7 + Vector3.UnitZ * 1.5f;
                    break;
                case 5:
                    Eye = P.Position + Orbit * 10 + Vector3.UnitZ * 3;
                    break;
                default:
                    Eye = P.Position - Dir * 8 + Vector3.UnitZ * 3;
                    break;
            }
            // The camera stays above the ground.
            Eye.Z = Math.Max(Eye.Z, Track.GetHeigh(new Vector2(Eye.X, Eye.Y)) + 1);
            // Target stays one metre above the car's position, except in the bonnet view, which
            // looks 10 m ahead.
            View = Matrix.CreateLookAt(Eye, Target, Up);
        }

        /// <summary>
        /// Builds the terrain: a vertex every TrackQualityLavel map pixels, lit from the sun and
        /// coloured from the colour map unless the map texture is drawn over it.
        /// </summary>
        void BuildTerrain()
        {
            TerrainTrack = Track;
            TerrainStep = Options.TrackQualityLavel;
            TerrainTextured = Options.MapTexturing;
            int W = Track.Heights.GetLength(0), H = Track.Heights.GetLength(1), S = TerrainStep;
            // For example, a height grid 257 pixels wide with step 2 gives 129 columns, at pixels
            // 0, 2, …, 256.
            TerrainColumns = (W - 1) / S + 1;
            TerrainRows = (H - 1) / S + 1;
            Vector3 Sun = Vector3.Normalize(Track.Options.SunPosition);
            VertexPositionColorTexture[] V = new VertexPositionColorTexture[TerrainColumns * TerrainRows];
            for (int y = 0; y < TerrainRows; y++)
                for (int x = 0; x < TerrainColumns; x++)
                {
                    int px = x * S, py = y * S;
                    // Pixel coordinates times MeterInPixel give metres, the units the height and
                    // normal lookups take.
                    Vector2 P = new Vector2(px, py) * Track.MeterInPixel;
                    float Height = Track.Heights[px, py];
                    // Light runs from 0.5 on slopes facing away from the sun to 1 on ground facing
                    // it.
                    float Light = 0.5f + 0.5f * Math.Max(0, Vector3.Dot(Track.GetNormal(P), Sun));
                    // When textured, the vertex colour is white so that the texture gives the
                    // colour and Light still shades it. Otherwise each axis is scaled in integer
                    // steps from the height grid to the colour map; for example, with 257 height
                    // pixels and a 1024-pixel map, px 128 reads map column 128*1024/257 = 510.
                    Color C = TerrainTextured ? Color.White : ColorData[py * Track.ColorMap.Height / H * Track.ColorMap.Width + px * Track.ColorMap.Width / W];
                    V[y * TerrainColumns + x] = new VertexPositionColorTexture(new Vector3(P, Height), new Color(C.ToVector3() * Light),
                        new Vector2(px / (W - 1f), py / (H - 1f)));
                }
            // The old buffers belong to the previous track or settings and are released before
            // replacement.
            TerrainVertices?.Dispose();
            TerrainVertices = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColorTexture), V.Length, BufferUsage.WriteOnly);
            TerrainVertices.SetData(V);
            // 16-bit indices reach one block of rows; the blocks are drawn with a base vertex.
            BlockRows = Math.Min(65536 / TerrainColumns - 1, TerrainRows - 1);
            // One index list serves every block, since each block's indices count from its base
            // vertex.
            short[] I = new short[BlockRows * (TerrainColumns - 1) * 6];
            int k = 0;
            for (int y = 0; y < BlockRows; y++)
                for (int x = 0; x < TerrainColumns - 1; x++)
                {
                    int a = y * TerrainColumns + x, b = a + TerrainColumns;
                    // Two triangles per grid cell: a is its top-left vertex and b the vertex one
                    // row below.
                    foreach (int i in new[] { a, b, a + 1, a + 1, b, b + 1 })
                        I[k++] = (short)i;
                }
            TerrainIndices?.Dispose();
            TerrainIndices = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, I.Length, BufferUsage.WriteOnly);
            TerrainIndices.SetData(I);
        }

        void DrawTerrain()
        {
            // The first call always builds the mesh, since TerrainTrack starts null.
            if (TerrainTrack != Track || TerrainStep != Options.TrackQualityLavel || TerrainTextured != Options.MapTexturing)
                BuildTerrain();
            Effect.World = Matrix.Identity;
            Effect.View = View;
            Effect.Projection = Proj;
            Effect.LightingEnabled = false;
            Effect.VertexColorEnabled = true;
            Effect.TextureEnabled = TerrainTextured;
            Effect.Texture = Track.ColorMap;
            // Clamping keeps the colour map from wrapping at the edges of the track; Draw sets
            // LinearWrap again afterwards.
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.SetVertexBuffer(TerrainVertices);
            GraphicsDevice.Indices = TerrainIndices;
            Effect.CurrentTechnique.Passes[0].Apply();
            // Each block starts at base vertex y * TerrainColumns, and the last block may be
            // shorter: with 100 rows and 62-row blocks, the blocks start at rows 0 and 62, and the
            // second draws 37 rows of quads.
            for (int y = 0; y < TerrainRows - 1; y += BlockRows)
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, y * TerrainColumns, 0, Math.Min(BlockRows, TerrainRows - 1 - y) * (TerrainColumns - 1) * 2);
        }

        public void Draw()
        {
            // Near plane 0.3 m and far plane 3000 m.
            Proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.3f, 3000);
            // The centre moves right, into the part of the screen beside the menus' left panel.
            if (ProjCarSelectMod)
                Proj *= Matrix.CreateTranslation(0.25f, 0, 0);
            if (DrawTrack)
            {
                Sky.Draw(View, Track);
                GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                // With culling off, triangles of both windings are drawn; the mirrored cars need
                // this, since a reflection reverses winding.
                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                DrawTerrain();
                if (Options.Reflections)
                {
                    // The car mirrored in the ground plane under it, mixed faintly over the ground.
                    GraphicsDevice.BlendState = Faint;
                    // With no depth test or write, the reflection lies over the ground and does
                    // not hide the real cars drawn next.
                    GraphicsDevice.DepthStencilState = DepthStencilState.None;
                    foreach (Car C in RaceCars)
                        C.Draw(Track, Matrix.CreateReflection(new Plane(Vector3.UnitZ, -Track.GetHeigh(C.Physics.Position2D))) * View, Proj);
                    GraphicsDevice.BlendState = BlendState.Opaque;
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
                foreach (Car C in RaceCars)
                    C.Draw(Track, View, Proj);
                SpriteRender.Draw(Track.MapObjects, Track, View, Proj);
                if (Options.DrawWheelsTrace && TraceCount > 0)
                {
                    GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                    Effect.World = Matrix.Identity;
                    Effect.TextureEnabled = false;
                    Effect.CurrentTechnique.Passes[0].Apply();
                    GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, Traces, 0, TraceCount * 2);
                }
                if (Options.Particals)
                    SpriteRender.Draw(Particals, Track, View, Proj);
                // Restores the default states for whatever draws after the engine.
                GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            }
            // For example, a 480-pixel-high viewport gives a 120-pixel map, and the info text then
            // starts at x = 140.
            int MapSize = GraphicsDevice.Viewport.Height / 4;
            if (DrawMiniMap && Options.DrawMiniMap)
                DrawMap(new Rectangle(10, 10, MapSize, MapSize));
            if (DrawCarSpeedTime && Options.DrawCarInfo)
                DrawInfo(DrawMiniMap && Options.DrawMiniMap ? MapSize + 20 : 10);
            if (DrawCarControls)
                CarControls.Draw();
        }

        /// <summary>
        /// The track from above (world Y up the screen), its gates (the next one yellow) and the
        /// cars (the followed one red).
        /// </summary>
        void DrawMap(Rectangle _R)
        {
            // K is pixels per metre: the map's width over the track's width in metres.
            float K = _R.Width / (Track.Heights.GetLength(0) * Track.MeterInPixel);
            // Screen Y is flipped so that world Y runs up the map; the colour map is drawn flipped
            // vertically to match.
            Func<Vector2, Vector2> ToMap = P => new Vector2(_R.X + P.X * K, _R.Bottom - P.Y * K);
            SpriteBatch.Begin();
            SpriteBatch.Draw(Track.ColorMap, _R, null, Color.White * 0.8f, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
            for (int i = 0; i < Track.Checkpoints.Count; i++)
            {
                Vector2 A = ToMap(Track.Checkpoints[i].A), B = ToMap(Track.Checkpoints[i].B);
                Color C = LookAtCar != null && LookAtCar.State.Checkpoint == i ? Color.Yellow : Color.White;
                // Each gate is the 1-pixel texture stretched to the gate's length and 2 pixels
                // thick, turned to the gate's angle.
                SpriteBatch.Draw(Pixel, A, null, C, (float)Math.Atan2(B.Y - A.Y, B.X - A.X), Vector2.Zero, new Vector2(Vector2.Distance(A, B), 2), SpriteEffects.None, 0);
            }
            foreach (Car Car in RaceCars)
                SpriteBatch.Draw(Pixel, ToMap(Car.Physics.Position2D), null, Car == LookAtCar ? Color.Red : Color.Blue, 0, new Vector2(0.5f), 6, SpriteEffects.None, 0);
            SpriteBatch.End();
        }

        /// <summary>
        /// Speed, race time and lap of laps; before the start, the countdown in the middle.
        /// </summary>
        void DrawInfo(int _X)
        {
            // Speed in m/s times 3.6 gives km/h; for example, 25 m/s shows 90.
            string S = (int)(LookAtCar.Physics.Velocity.Length() * 3.6f) + " km/h\nTime " + LookAtCar.State.RaceTime.ToString("0.00");
            if (RaceManager != null)
                S += "\nLap " + Math.Min(Math.Max(LookAtCar.State.Lap, 1), RaceManager.Laps) + " of " + RaceManager.Laps;
            SpriteBatch.Begin();
            // A black copy one pixel down and to the right shadows the white text.
            SpriteBatch.DrawString(Font, S, new Vector2(_X + 1, 11), Color.Black);
            SpriteBatch.DrawString(Font, S, new Vector2(_X, 10), Color.White);
            if (RaceManager != null && RaceManager.StartTime < 1)
            {
                // In State 0 the count is ceil(-StartTime), so StartTime -2.3 shows 3; in any
                // other state it shows "GO!" until StartTime reaches 1. It is drawn at 4 times
                // size, centred by half its measured size.
                string T = RaceManager.State == 0 ? ((int)Math.Ceiling(-RaceManager.StartTime)).ToString() : "GO!";
                SpriteBatch.DrawString(Font, T, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height) / 2, Color.Yellow, 0, Font.MeasureString(T) / 2, 4, SpriteEffects.None, 0);
            }
            SpriteBatch.End();
        }
    }
}
