/*
 * Checks Track and its helpers against small hand-built height maps: interpolated height, surface
 * normal and sun shadow, gate crossing by Checkpoint, start placement by SetCarToStart, and the
 * medal prize in TrackState. The last test runs the shipped car 0 round the shipped track 0 for a
 * whole race.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Car_Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class TrackTests
    {
        /// <summary>
        /// Level 50 by 10 m ground at the given height, with two gates spanning its full width
        /// across X at x = 10 and x = 30; gate 0 is the line SetCarToStart places the car at.
        /// </summary>
        static Track Flat(float _Height)
        {
            float[,] h = new float[50, 10];
            for (int x = 0; x < 50; x++)
                for (int y = 0; y < 10; y++)
                    h[x, y] = _Height;
            Track t = new Track(h, 1);
            t.Checkpoints.Add(new Checkpoint(new Vector2(10, 0), new Vector2(10, 9)));
            t.Checkpoints.Add(new Checkpoint(new Vector2(30, 0), new Vector2(30, 9)));
            return t;
        }

        [Fact]
        public void HeightsNormalsAndShadowComeFromTheHeightMap()
        {
            // Heights[x, y] = x + 2y on 2 m pixels: bilinear in between, slope 0.5 along X and 1 along Y
            float[,] h = new float[4, 4];
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    h[x, y] = x + 2 * y;
            Track t = new Track(h, 2);
            // With 2 m pixels, (3, 1) m is pixel (1.5, 0.5), where x + 2y gives 1.5 + 1 = 2.5.
            Assert.Equal(2.5f, t.GetHeigh(new Vector2(3, 1)), 4);
            Vector3 n = t.GetNormal(new Vector2(3, 3));
            Vector3 want = Vector3.Normalize(new Vector3(-0.5f, -1, 1));
            Assert.True(Vector3.Distance(want, n) < 1e-4f, n.ToString());

            // A 10 m wall at x = 5, the sun 45 degrees up toward +X: 4 m before it the shadow reaches 6 m
            float[,] w = new float[8, 3];
            for (int y = 0; y < 3; y++)
                w[5, y] = 10;
            Track s = new Track(w, 1);
            // Normalized (1, 0, 1) points 45 degrees up toward +X, so the ray from x = 1 climbs 1
            // m per metre and is 4 m up at the wall; at x = 6 nothing stands between the point and
            // the sun.
            s.Options.SunPosition = Vector3.Normalize(new Vector3(1, 0, 1));
            Assert.Equal(6, s.GetShadow(new Vector2(1, 1)), 3);
            Assert.Equal(0, s.GetShadow(new Vector2(6, 1)), 3);
        }

        [Fact]
        public void GateCountsAStepAcrossItInEitherDirection()
        {
            // A gate on x = 0 from y = -5 to 5; Collision takes the start and end of one step.
            Checkpoint c = new Checkpoint(new Vector2(0, -5), new Vector2(0, 5));
            Assert.True(c.Collision(new Vector2(-1, 0), new Vector2(1, 0)));
            // This step crosses x = 0 at y = 6, past the gate's end, and the next ends short of x
            // = 0, so neither counts; the last reverses the first and still counts.
            Assert.False(c.Collision(new Vector2(-1, 6), new Vector2(1, 6)));
            Assert.False(c.Collision(new Vector2(-2, 0), new Vector2(-1, 0)));
            Assert.True(c.Collision(new Vector2(1, 0), new Vector2(-1, 0)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SetCarToStartStandsBeforeGate0FacingAlongTheTrack(bool _Forward)
        {
            Track t = Flat(3);
            List<Wheel> wheels = new List<Wheel>();
            // Wheels sit 3 m apart lengthwise and 1.6 m across; the last is 0.1 m higher than the
            // others.
            foreach (Vector3 p in new[] { new Vector3(1.5f, 0.8f, -0.5f), new Vector3(1.5f, -0.8f, -0.5f), new Vector3(-1.5f, 0.8f, -0.5f), new Vector3(-1.5f, -0.8f, -0.4f) })
                wheels.Add(new Wheel { Position = p, Suspension = 0.2f });
            CarPhysics car = new CarPhysics(wheels);
            // A nonzero velocity shows that SetCarToStart clears it.
            car.Velocity = Vector3.One;
            t.SetCarToStart(car, _Forward);

            float dir = _Forward ? 1 : -1;
            Assert.Equal(Vector3.Zero, car.Velocity);
            Assert.True(Vector3.Distance(new Vector3(dir, 0, 0), car.CarDirection) < 1e-4f, car.CarDirection.ToString());
            // Forward the car must stand between x = 5 and 10, backward between 10 and 15: less
            // than 5 m before gate 0 along its heading.
            Assert.True((10 - car.Position.X) * dir > 0 && (10 - car.Position.X) * dir < 5, car.Position.ToString());
            // A 5 m step along the heading from there must cross gate 0.
            Assert.True(t.Checkpoints[0].Collision(car.Position2D, car.Position2D + new Vector2(car.CarDirection.X, car.CarDirection.Y) * 5));
            Assert.Equal(car.Position, car.CarWorld.Translation);
            // The lowest wheel touches the ground, none is under it
            float lowest = float.MaxValue;
            for (int i = 0; i < wheels.Count; i++)
                lowest = Math.Min(lowest, car.GetWheelPosition3D(i).Z);
            Assert.Equal(3, lowest, 4);
        }

        [Fact]
        public void PrizeIsTheNewMedalLessTheOldOne()
        {
            // Medal limits of 10, 20 and 30 s, with prizes 1000, 500 and 200.
            TrackState s = new TrackState { GoldTime = 10, SilverTime = 20, BronzeTime = 30, GoldPrize = 1000, SilverPrize = 500, BronzePrize = 200 };
            // 15 s is silver and an old time of 0 takes nothing off, so 500; 9 s gold against an
            // old 25 s bronze gives 1000 - 200 = 800; 18 against 19 s is silver both times, so 0.
            Assert.Equal(500, s.Prize(15, 0));
            Assert.Equal(800, s.Prize(9, 25));
            Assert.Equal(0, s.Prize(18, 19));
        }

        [Fact]
        public void ShippedCar0LapsShippedTrack0OnOneSteadyInputWithinBronze()
        {
            using var g = new TestGame();
            Tracks tracks = new Tracks();
            // Load fills tracks.TracksState, whose entry 0 gives the lap count and the bronze
            // limit.
            Track t = tracks.Load(0, g.Content);
            TrackState s = tracks.TracksState[0];
            Car car = new Car(null, null, File.ReadAllBytes(Path.Combine("Content", "Car0.car")));
            t.SetCarToStart(car.Physics, true);
            // One steady mouse input (a little left, half gas) holds car 0 on track 0's circle
            for (int i = 0; i < 60 * 200 && car.State.Lap <= s.Laps; i++)
            {
                // The inputs are set again before every Update, for at most 60 * 200 steps of 1/60
                // s, that is 200 s.
                car.Physics.WheelsAngle = 0.1f;
                car.Physics.Gas = 0.5f;
                car.Update(t, 1 / 60f);
            }
            // Lap beyond Laps means every lap was finished, and the race time must be within the
            // bronze limit.
            Assert.True(car.State.Lap > s.Laps, car.State.ToString());
            Assert.True(car.State.RaceTime <= s.BronzeTime, car.State.ToString());
        }
    }
}
