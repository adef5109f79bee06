/*
 * xUnit tests that drive EngineMain on track 0 and car 0, with TestGame supplying the graphics
 * device and content; each test calls TestHome.Use first. Start builds a one-car race and Drive
 * steps frames with the steering held. The tests check that the countdown holds the car, that an
 * autopilot lap ends the race and switches to a replay that repeats the recorded poses, that the
 * camera modes give distinct views, that the flags stop physics and particles, and that Draw fills
 * a render target with varied colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Car_Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    public class EngineMainTests
    {
        const float Dt = 1 / 60f;

        static EngineMain Engine(TestGame _G)
        {
            // A 1-by-1 white texture, which EngineMain stretches for map lines and car dots.
            Texture2D Pixel = new Texture2D(_G.GraphicsDevice, 1, 1);
            Pixel.SetData(new[] { Color.White });
            return new EngineMain(_G.GraphicsDevice, _G.Content, new SpriteBatch(_G.GraphicsDevice), Pixel);
        }

        /// <summary>
        /// As MenuOptions starts a race on track 0: a fresh car list, track, car, the followed car,
        /// then a RaceManager whose RaceEnd handler stops physics as the game's does.
        /// </summary>
        static Car Start(EngineMain _E, int _Laps, Action _End)
        {
            // A fresh list, since LoadCar only appends.
            _E.RaceCars = new List<Car>();
            _E.LoadTrack(0);
            Car Car = _E.LoadCar(0);
            _E.LookAtCar = Car;
            _E.DrawTrack = true;
            _E.RaceManager = new RaceManager(Car, _Laps, true, _E);
            // The handler turns physics off before telling the test the race ended.
            _E.RaceManager.RaceEnd += () => { _E.UpdatePhysics = false; _End(); };
            return Car;
        }

        /// <summary>
        /// Steps the engine with the steering held at _Wheel, as a held touch would.
        /// </summary>
        static void Drive(EngineMain _E, int _Frames, float _Wheel)
        {
            for (int i = 0; i < _Frames; i++)
            {
                // Set anew before every Update.
                _E.CarControls.LastWheelAngle = _Wheel;
                _E.Update(Dt);
            }
        }

        [Fact]
        public void RaceCountsDownDrivesTheLapEndsAndReplaysTheRecordedPath()
        {
            TestHome.Use();
            using var g = new TestGame();
            EngineMain E = Engine(g);
            bool Ended = false;
            Car Car = Start(E, 1, () => Ended = true);
            Vector3 Grid = Car.Physics.Position;
            Car.Physics.Gas = 1;
            // After 280 frames, about 4.7 s with full gas, the car must still be on its grid
            // position with physics off.
            for (int i = 0; i < 280; i++)
                E.Update(Dt);
            Assert.False(E.UpdatePhysics);
            Assert.Equal(Grid, Car.Physics.Position);

            // A driver steering at the gates' centres, round to the start line again
            Autopilot A = new Autopilot();
            List<Checkpoint> Gates = E.Track.Checkpoints;
            // The first two gates are repeated so that the path crosses the start line and runs on
            // past it.
            foreach (Checkpoint C in Gates.Concat(Gates.Take(2)))
                A.Points.Add(new AutopilotMovePoint((C.A + C.B) / 2, 8, 0.6f, 0));
            // At most 10800 frames, 180 s at 60 frames a second, stopping once the race ends.
            for (int i = 0; i < 60 * 180 && !Ended; i++)
            {
                A.Update(Car);
                // The steering the autopilot leaves in WheelsAngle is fed back as the held wheel.
                Drive(E, 1, Car.Physics.WheelsAngle);
                if (i == 40)
                    Assert.True(E.UpdatePhysics);
            }
            Assert.True(Ended);
            // A one-lap race ends with the lap count at 2.
            Assert.Equal(2, Car.State.Lap);
            Assert.True(E.UpdateFromReplay);

            // The finishing update played the replay's first frame; each node ends on its pose
            LinkedListNode<CarUpdateState> Node = Car.State.CarStates.First;
            // The first node starts at 1 because one frame was already played; each later node
            // starts at 0 and plays N frames before its pose is compared.
            int f = 1;
            for (int k = 0; k < 400; k++, Node = Node.Next, f = 0)
            {
                for (; f < Node.Value.N; f++)
                    E.Update(Dt);
                Assert.Equal(Node.Value.Position, Car.Physics.Position);
            }
            // The replay has carried the car more than 10 m from the grid.
            Assert.True(Vector3.Distance(Grid, Car.Physics.Position) > 10);
        }

        [Fact]
        public void CameraModesGiveDistinctViews()
        {
            TestHome.Use();
            using var g = new TestGame();
            EngineMain E = Engine(g);
            Start(E, 1, () => { });
            List<Matrix> Views = new List<Matrix>();
            for (int m = 0; m < 6; m++)
            {
                E.CameraMod = m;
                // One Update per mode writes the view for that mode; the six matrices must all
                // differ.
                E.Update(Dt);
                Views.Add(E.View);
            }
            Assert.Equal(6, Views.Distinct().Count());
            E.CameraTrackLook = true;
            // The menu orbit must differ from all six.
            E.Update(Dt);
            Assert.DoesNotContain(E.View, Views);
        }

        [Fact]
        public void FlagsOffStopPhysicsAndParticles()
        {
            TestHome.Use();
            using var g = new TestGame();
            EngineMain E = Engine(g);
            Car Car = Start(E, 1, () => { });
            E.UpdatePhysics = true;
            // With the race manager off, no countdown holds the car.
            E.UpdateRaceManager = false;
            Car.Physics.Gas = 1;
            Drive(E, 60, 0);
            // Full lock at speed: the front wheels slide and raise dust
            Drive(E, 60, 1);
            Assert.NotEmpty(E.Particals.ParticalsList);
            Vector3 P = Car.Physics.Position;

            // With Options.Particals off, sliding adds no dust, though the car keeps moving.
            E.Options.Particals = false;
            E.Particals.ParticalsList.Clear();
            Drive(E, 30, 1);
            Assert.Empty(E.Particals.ParticalsList);
            Assert.NotEqual(P, Car.Physics.Position);

            // With both flags off, Update neither moves the car nor ages the particle just added,
            // whose Time stays 0.
            E.UpdatePhysics = false;
            E.UpdateParticals = false;
            E.Particals.AddPartical(new Particals.Partical(P, Vector3.UnitZ));
            P = Car.Physics.Position;
            for (int i = 0; i < 10; i++)
                E.Update(Dt);
            Assert.Equal(P, Car.Physics.Position);
            Assert.Equal(0, E.Particals.ParticalsList.First.Value.Time);
        }

        [Fact]
        public void DrawsTheRaceIntoARenderTarget()
        {
            TestHome.Use();
            using var g = new TestGame();
            EngineMain E = Engine(g);
            Car Car = Start(E, 1, () => { });
            for (int i = 0; i < 200; i++)
                E.Update(Dt);
            // A 24-bit depth buffer, since Draw turns on depth testing.
            RenderTarget2D T = new RenderTarget2D(g.GraphicsDevice, 800, 480, false, SurfaceFormat.Color, DepthFormat.Depth24);
            g.GraphicsDevice.SetRenderTarget(T);
            E.Draw();
            g.GraphicsDevice.SetRenderTarget(null);
            // The frame is saved as a PNG file; the assertions below do not read it.
            using (FileStream F = File.Create("/tmp/engine_draw.png"))
                T.SaveAsPng(F, T.Width, T.Height);
            Color[] C = new Color[T.Width * T.Height];
            T.GetData(C);
            // Not one flat colour: sky, ground and car differ
            Assert.True(C.Distinct().Count() > 50);
        }
    }
}
