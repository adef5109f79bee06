using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    public class TrackOptions
    {
        public Vector3 SunPosition = Vector3.Normalize(new Vector3(1, 1, 1));
        public Color SunColor = Color.White;
    }

    public class Checkpoint
    {
        public Vector2 A, B;

        public Checkpoint(Vector2 _A, Vector2 _B)
        {
            A = _A;
            B = _B;
        }

        public bool Collision(Vector2 _From, Vector2 _To)
        {
            // The step goes from one side of line A-B to the other (either way), between A and B
            Vector2 g = B - A, s = _To - _From;
            float from = Cross(g, _From - A), to = Cross(g, _To - A);
            return (from > 0) != (to > 0) && Cross(s, A - _From) * Cross(s, B - _From) <= 0;
        }

        static float Cross(Vector2 _A, Vector2 _B)
        {
            return _A.X * _B.Y - _A.Y * _B.X;
        }
    }

    public class Track
    {
        public TrackOptions Options = new TrackOptions();
        public List<Checkpoint> Checkpoints = new List<Checkpoint>();
        public List<MapObject> MapObjects = new List<MapObject>();
        public float MeterInPixel = 1;
        public float[,] Heights;
        public Texture2D ColorMap;

        public Track(float[,] _Heights, float _MeterInPixel)
        {
            Heights = _Heights;
            MeterInPixel = _MeterInPixel;
        }

        /// <summary>
        /// _Objects: 4-byte MapObject records. Flags (T <= 100) mark the gates: the two flags of one type are
        /// a gate, gates go by type, the lowest being gate 0 (the start line). Trees are T > 100.
        /// </summary>
        public Track(float[,] _Heights, float _MeterInPixel, byte[] _Objects) : this(_Heights, _MeterInPixel)
        {
            for (int i = 0; i + 4 <= _Objects.Length; i += 4)
                MapObjects.Add(new MapObject(_Objects, i));
            foreach (var g in MapObjects.Where(o => o.T <= 100).GroupBy(o => o.T).OrderBy(g => g.Key))
            {
                MapObject a = g.First(), b = g.Last();
                Checkpoints.Add(new Checkpoint(new Vector2(a.X, a.Y) * MeterInPixel, new Vector2(b.X, b.Y) * MeterInPixel));
            }
        }

        public float GetHeigh(Vector2 _Position)
        {
            // Bilinear interpolation between the four map pixels round the point, clamped to the map's edge
            Vector2 p = _Position / MeterInPixel;
            int w = Heights.GetLength(0) - 1, h = Heights.GetLength(1) - 1;
            float x = MathHelper.Clamp(p.X, 0, w), y = MathHelper.Clamp(p.Y, 0, h);
            int x0 = Math.Min((int)x, w - 1), y0 = Math.Min((int)y, h - 1);
            float fx = x - x0, fy = y - y0;
            float h0 = MathHelper.Lerp(Heights[x0, y0], Heights[x0 + 1, y0], fx);
            float h1 = MathHelper.Lerp(Heights[x0, y0 + 1], Heights[x0 + 1, y0 + 1], fx);
            return MathHelper.Lerp(h0, h1, fy);
        }

        public Vector3 GetNormal(Vector2 _Position)
        {
            // Central differences of the height half a pixel to each side
            float d = MeterInPixel * 0.5f;
            float dx = GetHeigh(_Position + new Vector2(d, 0)) - GetHeigh(_Position - new Vector2(d, 0));
            float dy = GetHeigh(_Position + new Vector2(0, d)) - GetHeigh(_Position - new Vector2(0, d));
            return Vector3.Normalize(new Vector3(-dx, -dy, 2 * d));
        }

        public float GetShadow(Vector2 _Position)
        {
            // The lowest height at _Position from which the ray toward the sun clears the terrain:
            // marches a pixel at a time toward the sun while inside the map
            Vector3 sun = Vector3.Normalize(Options.SunPosition);
            Vector2 dir = new Vector2(sun.X, sun.Y);
            float shadow = GetHeigh(_Position);
            if (dir.Length() < 0.001f)
                return shadow;
            float rise = MeterInPixel * sun.Z / dir.Length();
            dir = Vector2.Normalize(dir) * MeterInPixel;
            Vector2 size = new Vector2(Heights.GetLength(0) - 1, Heights.GetLength(1) - 1) * MeterInPixel;
            Vector2 p = _Position + dir;
            for (int i = 1; p.X >= 0 && p.Y >= 0 && p.X <= size.X && p.Y <= size.Y; i++, p += dir)
                shadow = Math.Max(shadow, GetHeigh(p) - i * rise);
            return shadow;
        }

        public void SetCarToStart(CarPhysics _Car, bool _Forward)
        {
            // Stands just behind gate 0, facing across it toward gate 1 (away from gate 1 when not forward)
            Checkpoint c0 = Checkpoints[0], c1 = Checkpoints[1];
            Vector2 center = (c0.A + c0.B) / 2;
            Vector2 dir = Vector2.Normalize(new Vector2(c0.A.Y - c0.B.Y, c0.B.X - c0.A.X));
            if (Vector2.Dot(dir, (c1.A + c1.B) / 2 - center) < 0)
                dir = -dir;
            if (!_Forward)
                dir = -dir;
            _Car.VelocityZero();
            _Car.CarRotationZ = (float)Math.Atan2(dir.Y, dir.X);
            _Car.CarRotation = Matrix.CreateRotationZ(_Car.CarRotationZ);
            _Car.Position2D = center - dir * 3;
            // Lifts the car until its lowest wheel just touches the ground, springs unloaded
            _Car.Position.Z = float.MinValue;
            foreach (Wheel w in _Car.Wheels)
            {
                w.Suspension = 0;
                w.SuspensionVelocity = 0;
                Vector3 p = Vector3.Transform(w.Position, _Car.CarRotation);
                _Car.Position.Z = Math.Max(_Car.Position.Z, GetHeigh(_Car.Position2D + new Vector2(p.X, p.Y)) - p.Z);
            }
            _Car.CarWorld = _Car.CarRotation * Matrix.CreateTranslation(_Car.Position);
            _Car.WheelRotation = Matrix.CreateRotationZ(_Car.WheelsAngle) * _Car.CarRotation;
            _Car.CarDirection = Vector3.Transform(Vector3.UnitX, _Car.CarRotation);
            _Car.CarRight = Vector3.Transform(Vector3.UnitY, _Car.CarRotation);
            _Car.CarUpVector = Vector3.UnitZ;
            _Car.WheelDirection = Vector3.Transform(Vector3.UnitX, _Car.WheelRotation);
        }
    }

    public class TrackState
    {
        public int Laps;
        public float GoldTime, SilverTime, BronzeTime;
        public int GoldPrize, SilverPrize, BronzePrize;

        public int Prize(float _Time, float _OldBest)
        {
            // The new medal's prize less the old best's (0: no time yet, nothing earned)
            return MedalPrize(_Time) - (_OldBest == 0 ? 0 : MedalPrize(_OldBest));
        }

        int MedalPrize(float _Time)
        {
            return _Time <= GoldTime ? GoldPrize : _Time <= SilverTime ? SilverPrize : _Time <= BronzeTime ? BronzePrize : 0;
        }
    }

    public class Tracks
    {
        public List<TrackState> TracksState = new List<TrackState>
        {
            new TrackState { Laps = 3, GoldTime = 35, SilverTime = 38, BronzeTime = 42, GoldPrize = 1000, SilverPrize = 500, BronzePrize = 200 },
            new TrackState { Laps = 2, GoldTime = 55, SilverTime = 62, BronzeTime = 72, GoldPrize = 1500, SilverPrize = 800, BronzePrize = 300 }
        };
        // Per track: world metres per map pixel, metres per gray level of the height map, the sun
        public List<float> MeterInPixel = new List<float> { 1, 1 };
        public List<float> HeightScale = new List<float> { 0.05f, 0.08f };
        public List<TrackOptions> Options = new List<TrackOptions>
        {
            new TrackOptions { SunPosition = Vector3.Normalize(new Vector3(1, 0.6f, 0.5f)), SunColor = new Color(255, 240, 200) },
            new TrackOptions { SunPosition = Vector3.Normalize(new Vector3(-0.5f, 1, 0.35f)), SunColor = new Color(255, 200, 150) }
        };

        /// <summary>
        /// Builds track _N from Track{_N}_Height.png (gray), Track{_N}_Objects.bin and Track{_N}_Color.png in Content.
        /// </summary>
        public Track Load(int _N, ContentManager _Content)
        {
            Texture2D map = _Content.Load<Texture2D>("Track" + _N + "_Height");
            Color[] c = new Color[map.Width * map.Height];
            map.GetData(c);
            float[,] heights = new float[map.Width, map.Height];
            for (int i = 0; i < c.Length; i++)
                heights[i % map.Width, i / map.Width] = c[i].R * HeightScale[_N];
            MemoryStream objects = new MemoryStream();
            using (Stream s = TitleContainer.OpenStream(Path.Combine("Content", "Track" + _N + "_Objects.bin")))
                s.CopyTo(objects);
            Track track = new Track(heights, MeterInPixel[_N], objects.ToArray());
            track.Options = Options[_N];
            track.ColorMap = _Content.Load<Texture2D>("Track" + _N + "_Color");
            return track;
        }
    }
}
