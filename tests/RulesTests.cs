/*
 * Tests the game's rules and drawing directly on engine classes rather than through menus. The
 * rules covered are lap counting, the race manager's start and finish, prizes and saving, input
 * byte packing, touch and tilt controls, autopilot, casual steering, particles, map object packing
 * and replays. Tracks are built in memory, with Gates giving a flat track crossed by gates, and
 * Cross feeds gate crossings straight into CarRaceState.Update. Drawing tests render into Render's
 * 200×120 target with the shared projection P, then read pixels back as row × 200 + column. Tests
 * that save call TestHome.Use first, and the test that changes the static accelerometer reading
 * restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Car_Engine;
using GUI;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using XNA_Car_Game;
using Xunit;

namespace Tests;

public class RulesTests
{
    const float Dt = 1 / 60f;
    /// <summary>
    /// Row 60, column 100 of the 200×120 render, which is the centre pixel.
    /// </summary>
    const int Mid = 60 * 200 + 100;
    /// <summary>
    /// A field of view of 1 rad and an aspect of 200/120, matching Render's target.
    /// </summary>
    static readonly Matrix P = Matrix.CreatePerspectiveFieldOfView(1, 200 / 120f, 0.3f, 100);

    static EngineMain Engine(TestGame _G) => new EngineMain(_G.GraphicsDevice, _G.Content, new SpriteBatch(_G.GraphicsDevice), null);

    /// <summary>
    /// Raw car definition files from the Content folder, found relative to the working directory.
    /// </summary>
    static byte[] CarFile(int _N) => File.ReadAllBytes(Path.Combine("Content", "Car" + _N + ".car"));

    // Flat, with gates across it at x = 10, 20 ...
    static Track Gates(int _N)
    {
        // A 64×16 grid of zero heights, so the ground is flat.
        Track t = new(new float[64, 16], 1);
        // Gate i runs from (10 + 10i, 0) to (10 + 10i, 15), straight across the track.
        for (int i = 0; i < _N; i++)
            t.Checkpoints.Add(new Checkpoint(new Vector2(10 + 10 * i, 0), new Vector2(10 + 10 * i, 15)));
        return t;
    }

    // A race-state step across gate _Gate
    static void Cross(Car _Car, Track _T, int _Gate)
    {
        Checkpoint c = _T.Checkpoints[_Gate];
        // n is the gate's unit normal. For gate 0, from (10,0) to (10,15), it is (−1, 0), so the
        // step goes from (11, 7.5) to (9, 7.5) over 0.1 s. The crossing direction is the same
        // whichever way the race runs.
        Vector2 m = (c.A + c.B) / 2, n = Vector2.Normalize(new Vector2(c.A.Y - c.B.Y, c.B.X - c.A.X));
        _Car.State.Update(_Car, new Vector3(m - n, 0), new Vector3(m + n, 0), _T, 0.1f);
    }

    /// <summary>
    /// The default tolerance of 0.012 absorbs the byte rounding of inputs.
    /// </summary>
    static void Near(float _Want, float _Got, float _Tol = 0.012f) => Assert.True(Math.Abs(_Want - _Got) <= _Tol, _Want + " " + _Got);

    /// <summary>
    /// The touch is given as screen fractions and scaled by the viewport size into a pressed touch
    /// with id 1.
    /// </summary>
    static TouchCollection Touch(TestGame _G, float _X, float _Y) =>
        new TouchCollection(new[] { new TouchLocation(1, TouchLocationState.Pressed, new Vector2(_X, _Y) * _G.GraphicsDevice.Viewport.Bounds.Size.ToVector2()) });

    /// <summary>
    /// Returns the element and all of its descendants, depth first.
    /// </summary>
    static IEnumerable<GUIElement> All(GUIElement _E) => new[] { _E }.Concat(_E.Elements.SelectMany(All));

    static Color[] Render(GraphicsDevice _G, Action _Draw)
    {
        // The depth buffer lets nearer 3D surfaces hide farther ones.
        using var T = new RenderTarget2D(_G, 200, 120, false, SurfaceFormat.Color, DepthFormat.Depth24);
        _G.SetRenderTarget(T);
        _G.Clear(Color.Black);
        _Draw();
        // The target is unbound before its pixels are read back.
        _G.SetRenderTarget(null);
        Color[] C = new Color[200 * 120];
        T.GetData(C);
        return C;
    }

    [Fact]
    public void RaceStateLapsAtGate0BothWaysAndPointToPoint()
    {
        Track t = Gates(3);
        // Gates crossed (the first not due), lap after each, then events, next gate, times
        foreach (var (Fwd, NoLaps, Order, Lap, Want) in new[]
        {
            (true, false, new[] { 2, 0, 1, 2, 0 }, new[] { 0, 1, 1, 1, 2 }, (4, 2, 1, 4)),
            (false, false, new[] { 1, 0, 2, 1, 0 }, new[] { 0, 1, 1, 1, 2 }, (4, 2, 2, 4)),
            (true, true, new[] { 2, 0, 1, 2 }, new[] { 0, 0, 0, 1 }, (1, 1, 0, 3)),
            (false, true, new[] { 1, 0, 2 }, new[] { 0, 1, 1 }, (1, 1, 1, 2)),
        })
        {
            // A car with no models and no file is enough, since only its race state is used.
            Car c = new(null, null);
            c.State.TrackForward = Fwd;
            c.State.NoLaps = NoLaps;
            int Cps = 0, Laps = 0;
            c.State.CheckpointEvent += () => Cps++;
            c.State.LapEvent += () => Laps++;
            for (int i = 0; i < Order.Length; i++)
            {
                Cross(c, t, Order[i]);
                Assert.Equal(Lap[i], c.State.Lap);
            }
            // Row one traced: gate 2 first is not due, gate 0 starts lap 1, then gates 1 and 2
            // follow, and gate 0 again makes lap 2. That gives four gates counted, two lap events,
            // gate 1 due next and four times kept.
            Assert.Equal(Want, (Cps, Laps, c.State.Checkpoint, c.State.CheckpointsTimes.Count));
        }
    }

    [Fact]
    public void RaceManagerStartsOnTheGridEndsAfterTheLastLap()
    {
        using var g = new TestGame();
        EngineMain E = Engine(g);
        E.LoadTrack(0);
        Car car = E.LoadCar(0);
        RaceManager R = new(car, 2, true, E);
        int Starts = 0, Ends = 0;
        R.RaceStart += () => Starts++;
        R.RaceEnd += () => Ends++;
        Vector3 Grid = car.Physics.Position;
        car.Physics.Position += new Vector3(5, 5, 0);
        // Five whole seconds off the grid: still counting down, physics stopped and no start
        // event.
        for (int i = 0; i < 5; i++)
            R.Update(1);
        Assert.Equal((0, 0f, 0, false), (R.State, R.StartTime, Starts, E.UpdatePhysics));
        // Half a second more starts the race: state 1, one start event, physics on, and the car
        // back on its grid position.
        R.Update(0.5f);
        Assert.Equal((1, 1, true, Grid), (R.State, Starts, E.UpdatePhysics, car.Physics.Position));

        // Two laps of a 2-lap race: over only at the line after them
        int n = E.Track.Checkpoints.Count;
        // Crosses every gate twice in order. The first gate 0 starts lap 1 and the second starts
        // lap 2, so nothing has ended yet.
        for (int i = 0; i < 2 * n; i++)
            Cross(car, E.Track, i % n);
        Assert.Equal((2, 1, 0), (car.State.Lap, R.State, Ends));
        // The third crossing of gate 0 finishes the 2-lap race. After that the engine plays from
        // the replay with camera mode 2.
        Cross(car, E.Track, 0);
        R.Update(1);
        Assert.Equal((2, 1, false, true, 2, 0.5f), (R.State, Ends, R.InRace, E.UpdateFromReplay, E.CameraMod, R.StartTime));

        // No laps: point to point, over at the last gate
        R = new RaceManager(car, 0, true, E);
        // A manager with 0 laps on the same car. Its end event must not fire before the last gate
        // is crossed.
        R.RaceEnd += () => Ends++;
        for (int i = 0; i < n; i++)
        {
            Assert.Equal(1, Ends);
            Cross(car, E.Track, i);
        }
        Assert.Equal(2, Ends);
    }

    [Fact]
    public void GameStatePaysOnlyForABetterTimeAndSavesIt()
    {
        TestHome.Use();
        TrackState t = new() { GoldTime = 35, SilverTime = 38, BronzeTime = 42, GoldPrize = 1000, SilverPrize = 500, BronzePrize = 200 };
        var s = new GameState { ChallengeOpen = 3 };
        // Bronze 42, silver 38 and gold 35 pay 200, 500 and 1000, starting from 1000 money. 40
        // earns bronze (1200) and 45, being slower, earns nothing. 37 earns silver but pays only
        // 500 − 200 = 300 (1500), and the same 37 again pays nothing. 30 earns gold, paying 1000 −
        // 500 = 500 (2000).
        foreach (var (Time, Money, Best) in new[] { (40f, 1200, 40f), (45f, 1200, 40f), (37f, 1500, 37f), (37f, 1500, 37f), (30f, 2000, 30f) })
        {
            s.NewLapTime(new GameState.MapTime(0, Time, 0), t);
            // Assert.Single shows that each map keeps one stored time, its best.
            Assert.Equal((Money, Best), (s.Money, Assert.Single(s.MapTimes).Time));
        }
        s.MapOpen.Add(1);
        s.CarOpen.Add(1);
        s.MapTimes.Add(new GameState.MapTime(1, 41.5f, 3));
        s.Save();
        GameState l = new();
        Assert.True(l.Load());
        Assert.Equal((2000, 3), (l.Money, l.ChallengeOpen));
        Assert.Equal(s.MapTimes, l.MapTimes);
        // Only 1 was added, so the 0 in both lists is open in every new GameState.
        Assert.Equal(new byte[] { 0, 1 }, l.MapOpen);
        Assert.Equal(new byte[] { 0, 1 }, l.CarOpen);
    }

    [Fact]
    public void OptionsLoadBackEveryFieldOfTheirVersionOnly()
    {
        // The folder returned here must hold nothing but the options file once they are saved.
        string Home = TestHome.Use();
        Options o = new(), l = new();
        var F = typeof(Options).GetFields();
        // Every public field moves off its default: bools are flipped, ints and floats raised by
        // one, and any other type set to null.
        foreach (var f in F)
            f.SetValue(o, f.GetValue(o) switch { bool b => !b, int i => i + 1, float x => x + 1, _ => null });
        o.Save();
        Assert.True(l.Load());
        foreach (var f in F)
            Assert.Equal(f.GetValue(o), f.GetValue(l));
        // The version is in the file's name: a file of another version is not read
        string Saved = Assert.Single(Directory.GetFiles(Home));
        Assert.Equal("options1.6.rgo", Path.GetFileName(Saved));
        File.Move(Saved, Path.Combine(Home, "options1.5.rgo"));
        Assert.False(new Options().Load());
    }

    [Fact]
    public void InputsClampToTheirBytesDriveFollowsTheWheels()
    {
        CarPhysics p = new(new List<Wheel>());
        float[] In = { 0.5f, -0.5f, 0, 1, 2, -1, -2 };
        // Gas and wheel angle map −1…1 to 127 + 128·v, clamped to a byte. So 0.5 gives 191, −0.5
        // gives 63, 1 gives 255, and −1 gives −1, clamped to 0.
        Assert.Equal(new byte[] { 191, 63, 127, 255, 255, 0, 0 }, In.Select(v => { p.Gas = v; return p.gas; }));
        // Brake maps 0…1 to 255·v, truncated and clamped: 0.5 gives 127, and negatives give 0.
        Assert.Equal(new byte[] { 127, 0, 0, 255, 255, 0, 0 }, In.Select(v => { p.Brake = v; return p.brake; }));
        Assert.Equal(new byte[] { 191, 63, 127, 255, 255, 0, 0 }, In.Select(v => { p.WheelsAngle = v; return p.wa; }));
        // Reading back undoes the packing: byte 0 gives (0 − 127)/128.
        Assert.Equal(-127 / 128f, p.Gas);
        // Gas in range lets the brake off, clamped gas does not
        p.Brake = 1;
        p.Gas = 2;
        p.Gas = -1;
        Assert.Equal(1, p.Brake);
        p.Gas = 0.3f;
        Assert.Equal(0, p.Brake);

        // Only the front wheels drive: front-wheel drive
        Car c = new(null, null, CarFile(0));
        // Wheels with positive X get Drive set, the rest are cleared.
        foreach (Wheel w in c.Physics.Wheels)
            w.Drive = w.Position.X > 0;
        // Drive and DriveWheels are only read after one Update, on a track with no gates.
        c.Physics.Update(Gates(0), Dt);
        Assert.Equal(((int)CarDrive.FrontWheels, 2), (c.Physics.Drive, c.Physics.DriveWheels.Count));
    }

    [Fact]
    public void ControlAreasWheelCurveCentringAndTilt()
    {
        using var g = new TestGame();
        EngineMain E = Engine(g);
        CarControls C = E.CarControls;
        Car car = new(null, null);
        CarPhysics p = car.Physics;
        var None = new TouchCollection(new TouchLocation[0]);
        E.Options.WheelOrder = 1;
        // Type, press (% of screen), tenths of gas, brake, wheel (1 at top, bottom, left; times 1.2)
        int[,] T =
        {
            { 0, 10, 35, 8, 0, 0 }, { 0, 10, 91, 0, 8, 0 }, { 0, 70, 75, 0, 0, 6 },
            { 1, 90, 35, 8, 0, 0 }, { 1, 90, 91, 0, 8, 0 }, { 1, 10, 75, 0, 0, 6 },
            { 2, 80, 58, 8, 0, 0 }, { 2, 80, 92, 0, 8, 0 }, { 2, 70, 88, 0, 6, 6 },
            { 3, 20, 58, 8, 0, 0 }, { 3, 20, 92, 0, 8, 0 }, { 3, 10, 88, 0, 6, 6 },
        };
        // Types 1 and 3 put the areas on the other side of the screen from types 0 and 2. In types
        // 2 and 3, one area sets brake and wheel together.
        for (int i = 0; i < T.GetLength(0); i++)
        {
            E.Options.ContolMetod = T[i, 0];
            // Each row starts from rest, so one touch alone sets the values.
            p.Gas = p.Brake = p.WheelsAngle = C.LastWheelAngle = 0;
            C.Update(car, Touch(g, T[i, 1] / 100f, T[i, 2] / 100f));
            Assert.Equal((T[i, 3], T[i, 4], T[i, 5]), ((int)MathF.Round(p.Gas * 10), (int)MathF.Round(p.Brake * 10), (int)MathF.Round(p.WheelsAngle * 10)));
        }

        // A quarter into type 0's wheel area from either side, on each curve
        E.Options.ContolMetod = 0;
        // The order is an exponent on the linear value 0.6: 0.6² = 0.36 and √0.6 ≈ 0.775. The side
        // only flips the sign.
        foreach (var (Order, Want) in new[] { (1f, .6f), (2f, .36f), (.5f, .775f) })
            foreach (int Side in new[] { 1, -1 })
            {
                E.Options.WheelOrder = Order;
                C.LastWheelAngle = 0;
                C.Update(car, Touch(g, .8f - Side * .1f, .75f));
                Near(Side * Want, p.WheelsAngle);
            }

        // Let go: held, then back by WheelBackSpeed an update, less a byte step at most
        C.Update(car, None);
        // The release starts from −0.775, left by the last case above. Each update must bring the
        // angle 0.022 to 0.031 toward zero until it is within 0.05.
        for (float a = p.WheelsAngle; a < -0.05f; a = p.WheelsAngle)
        {
            C.Update(car, None);
            Assert.InRange(p.WheelsAngle - a, 0.022f, 0.031f);
        }
        // Three more updates bring both the held angle and the car's angle to exactly zero.
        for (int i = 0; i < 3; i++)
            C.Update(car, None);
        Assert.Equal((0f, 0f), (C.LastWheelAngle, p.WheelsAngle));

        // A 0.3 rad tilt, either way round, steers only with the option on
        E.Options.WheelOrder = 1;
        // Accelerometer.Reading is static, so it is kept and put back in finally. The expected
        // 0.36 is 1.2 × 0.3.
        var Keep = Accelerometer.Reading;
        try
        {
            foreach (float x in new[] { -1f, 1 })
                foreach (bool On in new[] { true, false })
                {
                    // An x of −1 turns the reading round, and the steer must come out the same.
                    Accelerometer.Reading.Acceleration = new Vector3(MathF.Cos(.3f), -MathF.Sin(.3f), 0) * x;
                    E.Options.Accelerometer = On;
                    C.LastWheelAngle = 0;
                    C.Update(car, None);
                    Near(On ? .36f : 0, p.WheelsAngle);
                }
        }
        finally
        {
            Accelerometer.Reading = Keep;
        }
    }

    [Fact]
    public void AutopilotSteersPassesAndWraps()
    {
        Car c = new(null, null);
        Autopilot A = new();
        A.Points.Add(new AutopilotMovePoint(new Vector2(10, 10), 2, 0.5f, 0));
        A.Points.Add(new AutopilotMovePoint(new Vector2(20, 0), 2, 0.25f, 0.5f));
        // Car position and heading, then the point it aims at and the wheel angle
        foreach (var (Pos, Dir, Point, Wheel) in new[]
        {
            (new Vector2(7, 7), 1, 0, MathHelper.PiOver4),
            (new Vector2(9, 9), 1, 1, -MathF.Atan2(9, 11)),
            (new Vector2(19.5f, 0.5f), -1, 0, -MathHelper.PiOver4),
        })
        {
            // At (7,7) facing +X, point 0 at (10,10) lies 45° to the left, giving π/4. At (9,9)
            // the car is within 2 of point 0, so it moves on and aims at (20,0) along (11,−9). At
            // (19.5,0.5) it is within 2 of the last point and wraps to point 0; facing −X, that
            // point is 45° to the right, giving −π/4.
            c.Physics.Position2D = Pos;
            c.Physics.CarDirection = Vector3.UnitX * Dir;
            A.Update(c);
            Assert.Equal(Point, A.CurrentPoint);
            Near(Wheel, c.Physics.WheelsAngle);
            // Gas and brake come from the point being aimed at.
            Near(A.Points[Point].Gas, c.Physics.Gas);
            Near(A.Points[Point].Brake, c.Physics.Brake);
        }
        // Straight at the point, where the dot rounds to just above 1
        A.CurrentPoint = 0;
        // From (8,2), the point (10,10) lies along (2,8), parallel to the heading (1,4). The wheel
        // must come out 0 even though the dot product of the unit vectors rounds above 1.
        c.Physics.Position2D = new Vector2(8, 2);
        c.Physics.CarDirection = new Vector3(1, 4, 0);
        A.Update(c);
        Near(0, c.Physics.WheelsAngle);

        AutopilotMovePoint Hi = new(Vector2.Zero, 50, 2, -1), Lo = new(Vector2.Zero, 0.1f, -2, 3);
        // Recovery clamps R to 0.3…30, gas to −1…1 and brake to 0…1. Hi and Lo each hit opposite
        // ends.
        Hi.Recovery();
        Lo.Recovery();
        Assert.Equal((30f, 1f, 0f, 0.3f, -1f, 1f), (Hi.R, Hi.Gas, Hi.Brake, Lo.R, Lo.Gas, Lo.Brake));
    }

    [Fact]
    public void CasualSteeringAimsAndLetsTractionOff()
    {
        Car c = new(null, null);
        c.Physics.CarDirection = Vector3.UnitX;
        // A speed of 10 at 0.3 rad off the car's heading.
        Vector3 Slide = new Vector3(MathF.Cos(.3f), MathF.Sin(.3f), 0) * 10;
        // Velocity, wheel, yaw rate, then wheel out, gas (from 0.5), traction control off
        foreach (var (V, W, Yaw, WantW, WantGas, Off) in new[]
        {
            (Vector3.UnitX * 10, 0.2f, -1f, 0.2f, 0.8f, true),
            (Vector3.UnitX * 10, 0.2f, 1f, 0.2f, 0.5f, false),
            (Slide, 0f, -1f, -MathF.Atan2(Slide.Y, Slide.X + 0.1f), 0.5f, false),
        })
        {
            // Row one drives straight with yaw −1: gas rises from 0.5 to 0.8 and traction control
            // is turned off. Row two, with yaw +1, leaves gas alone. In the slide, the wheel turns
            // against it to −atan2(y, x + 0.1), replacing the given 0.
            c.Physics.Velocity = V;
            c.Physics.AngleVelocity = new Vector3(0, 0, Yaw);
            float w = W, Gas = 0.5f;
            CarControlsCasual.CalcWheelAngle(c, ref w, ref Gas);
            Near(WantW, w, 1e-4f);
            Near(WantGas, Gas, 1e-4f);
            // Row two shows that the call also clears TractionControl_Disable, not only sets it.
            Assert.Equal(Off, c.Physics.TractionControl_Disable);
        }
    }

    [Fact]
    public void ParticalsMoveSlowAndExpire()
    {
        Particals P = new();
        var a = new Particals.Partical(Vector3.Zero, new Vector3(4, -4, 1));
        P.AddPartical(a);
        P.AddPartical(new Particals.Partical(Vector3.One, Vector3.Zero) { LiveTime = 0.5f });
        P.Update(0.25f);
        // Moved by the old velocity; drag v³ · dt · 0.03 a component
        Assert.Equal(new Vector3(1, -1, 0.25f), a.Position);
        // 4³ · 0.25 · 0.03 = 0.48, so 4 becomes 3.52, and 1 · 0.25 · 0.03 = 0.0075, so 1 becomes
        // 0.9925.
        Assert.True(Vector3.Distance(new Vector3(3.52f, -3.52f, 0.9925f), a.Velocity) < 1e-5f);
        // The checks come at 0.5, 0.75, 1.0 and 1.25 s in all. The particle with 0.5 s to live is
        // still there at 0.5 and gone by 0.75, and the other is gone by 1.25.
        foreach (int Left in new[] { 2, 1, 1, 0 })
        {
            P.Update(0.25f);
            Assert.Equal(Left, P.ParticalsList.Count);
        }
    }

    [Fact]
    public void MapObjectIs8BitType12BitY12BitX()
    {
        byte[] d = new byte[8];
        // The value is written little-endian at offset 4, so the constructor must read from the
        // offset it is given.
        BitConverter.GetBytes(0x12345678u).CopyTo(d, 4);
        MapObject o = new(d, 4);
        // 0x123 comes from the top 12 bits, 0x456 from the next 12 and 0x78 from the low byte.
        Assert.Equal((0x123, 0x456, (byte)0x78), (o.X, o.Y, o.T));
        o = new MapObject(BitConverter.GetBytes(uint.MaxValue), 0);
        // All bits set gives each field its largest value, so no field spills into another.
        Assert.Equal((4095, 4095, (byte)255), (o.X, o.Y, o.T));
    }

    [Fact]
    public void SavedRecordsReplayTheirInputsThenSnap()
    {
        Track t = Gates(2);
        Car c = new(null, null, CarFile(0));
        CarPhysics p = c.Physics;
        // The records differ in gas, brake, ABS and x position, and each is turned about Z by
        // x/80. N is how many frames a record lasts.
        CarUpdateState Rec(byte _Gas, byte _Brake, bool _ABS, float _X, int _N) => new CarUpdateState(p)
            { Gas = _Gas, WheelsAngle = 200, Brake = _Brake, TractionControl = false, ABS = _ABS, Position = new Vector3(_X, 8, 1), Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, _X / 80), N = _N };
        CarUpdateState a = Rec(255, 0, false, 40, 3), b = Rec(127, 255, true, 45, 2);
        c.State.CarStates = new LinkedList<CarUpdateState>(new[] { a, b });
        // Saving and loading the race must give back equal records in the same order.
        c.State.Load(c.State.SaveRace());
        Assert.Equal(new[] { a, b }, c.State.CarStates);
        for (int f = 1; f <= 5; f++)
        {
            c.UpdateReplay(t, Dt);
            // a covers frames 1 to 3 and b covers frames 4 and 5, following their N.
            CarUpdateState r = f <= 3 ? a : b;
            Assert.Equal((r.Gas, r.WheelsAngle, r.Brake, r.TractionControl, r.ABS), (p.gas, p.wa, p.brake, p.TractionControl, p.ABS));
            // The position equals a record's only on that record's last frame; in between, physics
            // moves the car.
            Assert.Equal(f == 3 || f == 5, p.Position == r.Position);
        }
        Assert.Equal(Matrix.CreateFromQuaternion(b.Rotation), p.CarRotation);
        // Past the last record it plays again from the grid
        c.UpdateReplay(t, Dt);
        // Frame 6 is past the last record, so the replay starts again at the first node and the
        // car is back near the start.
        Assert.Same(c.State.CarStates.First, c.State.ReplayState);
        Assert.True(p.Position.X < 10);

        // Recording: only the brake changes where gas and wheels compare equal, and a record starts
        CarRaceState s = new();
        (p.gas, p.wa, p.brake) = ((byte)0, (byte)0, (byte)0);
        // A fresh CarRaceState records the car's current input bytes on each Update.
        s.Update(c, p.Position, p.Position, t, Dt);
        (p.gas, p.wa, p.brake) = ((byte)127, (byte)127, (byte)255);
        s.Update(c, p.Position, p.Position, t, Dt);
        Assert.Equal(new byte[] { 0, 255 }, s.CarStates.Select(r => r.Brake));
    }

    [Fact]
    public void CarDrawsFixedLitAndSunLitDarkerInShadow()
    {
        using var g = new TestGame();
        GraphicsDevice G = g.GraphicsDevice;
        Car c = new(g.Content.Load<Model>("Car"), g.Content.Load<Model>("Wheel"), CarFile(0));
        // The camera at (20,25,4) looks at the car at (20,32).
        Matrix V = Matrix.CreateLookAt(new Vector3(20, 25, 4), new Vector3(20, 32, 0.5f), Vector3.UnitZ);
        // The sun in +X; in the shadow of a 30 m wall the car is darker
        int[] Sum = new int[2];
        Color[] C = null;
        for (int s = 0; s < 2; s++)
        {
            Track t = new(new float[64, 64], 1);
            // Run 0 has no wall. Run 1 raises Heights[26, y] and Heights[27, y] to 30 for all 64
            // rows.
            for (int y = 0; y < 64 * s; y++)
                t.Heights[26, y] = t.Heights[27, y] = 30;
            t.Options.SunPosition = Vector3.Normalize(new Vector3(1, 0, 1));
            c.Physics.Position = new Vector3(20, 32, 0.6f);
            // One physics step runs at the new position before the draw.
            c.Physics.Update(t, Dt);
            C = Render(G, () => c.Draw(t, V, P));
            Sum[s] = C.Sum(k => k.R + k.G + k.B);
        }
        // The shadowed brightness must fall between a quarter and four fifths of the sunlit sum.
        Assert.InRange(Sum[1], Sum[0] / 4, Sum[0] * 4 / 5);
        // The fixed-light draw covers the same pixels
        Func<Color[], bool[]> Lit = D => D.Select(k => k != Color.Black).ToArray();
        // C holds the shadowed run's pixels, and the mask marks every pixel not left black.
        Assert.True(Lit(C).Count(k => k) > 1000);
        // The BasicEffect draw must cover exactly the same pixels.
        Assert.Equal(Lit(C), Lit(Render(G, () => c.Draw(V, P, new BasicEffect(G)))));
    }

    [Fact]
    public void SkyAndSpritesDraw()
    {
        using var g = new TestGame();
        GraphicsDevice G = g.GraphicsDevice;
        Track t = new(new float[64, 64], 1);
        t.Options.SunPosition = Vector3.UnitX;
        t.Options.SunColor = Color.Red;
        Sky S = new(new SpriteBatch(G), g.Content);
        // At the sun, then 30 degrees down away: the gradient lifts off the lower half
        Color[] C = Render(G, () => S.Draw(Matrix.CreateLookAt(Vector3.Zero, Vector3.UnitX, Vector3.UnitZ), t));
        // Looking straight at the sun in +X puts it at the centre pixel, in the sun's colour.
        Assert.Equal(Color.Red, C[Mid]);
        // The direction (−√3, 0, −1) looks away from the sun, 30° below the horizon.
        C = Render(G, () => S.Draw(Matrix.CreateLookAt(Vector3.Zero, new Vector3(-MathF.Sqrt(3), 0, -1), Vector3.UnitZ), t));
        Assert.DoesNotContain(Color.Red, C);
        // These are rows 10 and 110 of column 100, near the top and the bottom.
        Assert.Equal((Color.White, new Color(81, 131, 201)), (C[10 * 200 + 100], C[110 * 200 + 100]));

        Options O = new();
        SpriteRender R = new(O, G, g.Content);
        // The camera, 15 units from (32,32), looks along +X at eye height 1.
        Matrix V = Matrix.CreateLookAt(new Vector3(17, 32, 1), new Vector3(32, 32, 1), Vector3.UnitZ);
        // Packs X 32, Y 32 and type T in the bit layout tested above.
        Func<int, List<MapObject>> At32 = T => new List<MapObject> { new MapObject(BitConverter.GetBytes((uint)(32 << 20 | 32 << 8 | T)), 0) };
        // Trees only with their option; flag type 2 has type 1's colour
        foreach (bool On in new[] { true, false })
        {
            O.MapObjects = On;
            // With the option off nothing is drawn, and the centre keeps the clear colour.
            Assert.Equal(On ? Color.White : Color.Black, Render(G, () => R.Draw(At32(150), t, V, P))[Mid]);
        }
        Assert.Equal(new Color(57, 210, 123), Render(G, () => R.Draw(At32(2), t, V, P))[Mid]);
        // More of each than the 1000 quads that the arrays hold
        O.MapObjects = true;
        // 2002 objects, half of each type, exceed the arrays' 1000 quads. The draw only has to
        // complete.
        Render(G, () => R.Draw(Enumerable.Range(0, 2002).SelectMany(i => At32(i % 2 == 0 ? 150 : 1)).ToList(), t, V, P));

        // Dust: on the ground, half faded at half its life
        Particals D = new();
        D.AddPartical(new Particals.Partical(new Vector3(32, 32, 40), Vector3.Zero) { Time = 0.5f });
        // The dust is placed at z 40 but must be drawn on the ground to reach the centre pixel.
        Assert.InRange(Render(G, () => R.Draw(D, t, V, P))[Mid].R, 120, 135);
    }

    [Fact]
    public void MenuBackAndSlidersGoAsTheirCommentsSay()
    {
        // No options file may exist yet, because Load must fail for the first ten rows.
        TestHome.Use();
        using var g = new Game1();
        g.RunOneFrame();
        // State, race mode, then the state Back leads to; 9 has no case
        int[,] T =
        {
            { 2, 2, 1 }, { 1, 2, 0 }, { 3, 2, 2 }, { 3, 1, 7 }, { 7, 1, 6 }, { 6, 1, 0 }, { 12, 1, 0 },
            { 11, 1, 8 }, { 10, 1, 8 }, { 10, 2, 9 }, { 5, 2, 0 }, { 9, 2, 9 },
        };
        for (int i = 0; i < T.GetLength(0); i++)
        {
            // Each row runs Back from its state with a replay speed of 5. The speed stays at 5
            // except from the replay, state 10, which resets it to 1.
            g.MenuState = T[i, 0];
            g.RaceMod = T[i, 1];
            g.Engine.ReplaySpeed = 5;
            g.Menu.Back();
            // The options file first appears after Back from state 5 in row 10 and stays, so no
            // earlier row saved it.
            Assert.Equal((T[i, 2], T[i, 0] == 10 ? 1 : 5, i >= 10), (g.MenuState, g.Engine.ReplaySpeed, new Options().Load()));
        }

        g.Menu.CreateReplayMenu();
        var S = All(g.Gui.MainElement).OfType<ScrollBar>().Single();
        foreach (var (At, Speed) in new[] { (1f, .1f), (.75f, .5f), (.5f, 1f), (.25f, 6f), (0f, 11f) })
        {
            // Setting Value in code updates the speed at once. Below 0.5, each quarter adds 5
            // (0.25 gives 6, 0 gives 11).
            S.Value = At;
            Assert.Equal(Speed, g.Engine.ReplaySpeed);
        }

        // Seeded from the stored 1.5
        g.Menu.CreateOptionsControlsMenu();
        S = All(g.Gui.MainElement).OfType<ScrollBar>().Single();
        // WheelOrder = 5 · (1 − value): 1.5 gives 0.7, and values 0.6, 0 and 1 give 2, 5 and 0.
        Near(0.7f, S.Value, 1e-5f);
        foreach (var (At, Order) in new[] { (.6f, 2f), (0f, 5f), (1f, 0f) })
        {
            S.Value = At;
            Near(Order, g.Engine.Options.WheelOrder, 1e-5f);
        }
    }
}
