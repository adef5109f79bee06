using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    public class EngineMain
    {
        public Options Options = new Options();
        public Tracks Tracks = new Tracks();
        public Cars Cars = new Cars();
        public Track Track;
        public List<Car> RaceCars = new List<Car>();
        public Car LookAtCar;
        public RaceManager RaceManager;
        public float ReplaySpeed = 1;

        public bool UpdatePhysics, UpdateRaceManager, UpdateFromReplay, UpdateParticals, UpdateCamera;
        public bool CameraTrackLook, ProjCarSelectMod;
        public bool DrawTrack, DrawCarSpeedTime, DrawMiniMap, DrawCarControls;
        public int CameraMod;

        public EngineMain(GraphicsDevice _GraphicsDevice, ContentManager _Content, SpriteBatch _SpriteBatch, Texture2D _Pixel)
        {
        }

        public void LoadTrack(int _N)
        {
        }

        public Car LoadCar(int _N)
        {
            return null;
        }

        public void Update(float _Dt)
        {
        }

        public void Draw()
        {
        }
    }
}
