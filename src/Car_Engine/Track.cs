using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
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
            return false;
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
            return 0;
        }

        public void SetCarToStart(CarPhysics _Car, bool _Forward)
        {
        }
    }

    public class TrackState
    {
        public int Laps;
        public float GoldTime, SilverTime, BronzeTime;
        public int GoldPrize, SilverPrize, BronzePrize;

        public int Prize(float _Time, float _OldBest)
        {
            return 0;
        }
    }

    public class Tracks
    {
        public List<TrackState> TracksState = new List<TrackState>();
    }

    public class Cars
    {
        public List<int> Prizes = new List<int>();
    }
}
