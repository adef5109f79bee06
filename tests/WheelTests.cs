/*
 * Runs the shipped car files through Car.Update at a fixed 1/60 s step on height-map tracks. The
 * tests check settling, driving and reversing, braking, steering, flying off a drop, traction
 * control, and a byte-exact load and save. Place and Run are the shared path: Place builds a car
 * and lets it settle with no input, and Run holds one set of inputs over a span. Forward reduces
 * the velocity to a signed speed along the heading.
 */
using System;
using System.IO;
using Car_Engine;
using Microsoft.Xna.Framework;
using Xunit;

// A car on its wheels through Car.Update, as the race runs it; the cars are the shipped car files.
public class WheelTests
{
    const float Dt = 1f / 60f;
    /// <summary>
    /// Zero heights on 64 by 64 pixels of 4 m make a level 256 m square; the driving tests start
    /// far enough in to stay on it.
    /// </summary>
    static readonly Track Flat = new Track(new float[64, 64], 4f);

    static byte[] CarFile(int _N)
    {
        // Read from the Content folder beside the test binaries.
        return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "Car" + _N + ".car"));
    }

    // A car dropped from just above the ground at (x, y), left to settle for a second
    static Car Place(int _N, Track _Track, float _X, float _Y)
    {
        Car car = new Car(null, null, CarFile(_N));
        // The car starts 0.6 m above the ground height at (x, y), with its velocity cleared so the
        // drop starts from rest.
        car.Physics.Position = new Vector3(_X, _Y, _Track.GetHeigh(new Vector2(_X, _Y)) + 0.6f);
        car.Physics.VelocityZero();
        Run(car, _Track, 1, 0, 0, 0);
        return car;
    }

    static void Run(Car _Car, Track _Track, float _Seconds, float _Gas, float _Steer, float _Brake)
    {
        _Car.Physics.Gas = _Gas;
        _Car.Physics.Brake = _Brake;
        _Car.Physics.WheelsAngle = _Steer;
        // Steps Dt at a time while the summed time is under the span, so a span of Dt runs exactly
        // one step; the inputs stay set after Run returns.
        for (float t = 0; t < _Seconds; t += Dt)
            _Car.Update(_Track, Dt);
    }

    static float Forward(CarPhysics _P)
    {
        // Negative when the car rolls backwards.
        return Vector3.Dot(_P.Velocity, _P.CarDirection);
    }

    [Fact]
    public void LeftOnFlatGroundSettlesAtASteadyHeightAndStays()
    {
        Car car = Place(0, Flat, 100, 100);
        float z = car.Physics.Position.Z;
        Run(car, Flat, 5, 0, 0, 0);
        // The resting height must lie between 0.3 and 0.6 m, and five more seconds must leave it
        // unchanged to 3 places.
        Assert.InRange(z, 0.3f, 0.6f);
        Assert.Equal(z, car.Physics.Position.Z, 3);
        Assert.True(car.Physics.Velocity.Length() < 0.01f);
        Assert.All(car.Physics.Wheels, w => Assert.False(w.Fly));
    }

    [Fact]
    public void GasDrivesAlongCarDirectionAndReverseGasBackwards()
    {
        Car car = Place(0, Flat, 40, 128);
        Vector3 start = car.Physics.Position, dir = car.Physics.CarDirection;
        Run(car, Flat, 4, 1, 0, 0);
        Assert.True(Forward(car.Physics) > 15);
        // At least 30 m along the starting heading in 4 s; the second car starts at x = 200 so
        // that reverse has room.
        Assert.True(Vector3.Dot(car.Physics.Position - start, dir) > 30);

        car = Place(0, Flat, 200, 128);
        Run(car, Flat, 3, -0.5f, 0, 0);
        Assert.True(Forward(car.Physics) < -3);
    }

    [Fact]
    public void TheBrakeStopsTheCar()
    {
        Car car = Place(0, Flat, 20, 128);
        Run(car, Flat, 4, 1, 0, 0);
        float x = car.Physics.Position.X;
        Run(car, Flat, 5, 0, 0, 1);
        Assert.True(car.Physics.Velocity.Length() < 0.1f);
        // While braking to under 0.1 m/s, the car must cover between 5 and 40 m more along X.
        Assert.InRange(car.Physics.Position.X - x, 5, 40);
    }

    [Fact]
    public void SteeringTurnsTheHeadingToTheSteeredSide()
    {
        foreach (float steer in new[] { 0.3f, -0.3f })
        {
            Car car = Place(0, Flat, 128, 128);
            Run(car, Flat, 3, 0.5f, steer, 0);
            // Atan2 gives the heading in the ground plane in radians; it must end over 0.5 rad
            // counterclockwise for positive steer and clockwise for negative.
            float heading = (float)Math.Atan2(car.Physics.CarDirection.Y, car.Physics.CarDirection.X);
            Assert.True(heading * Math.Sign(steer) > 0.5f);
            // the tyres' side force keeps the car going where it points
            Assert.True(Math.Abs(Vector3.Dot(car.Physics.Velocity, car.Physics.CarRight)) < 0.2f * car.Physics.Velocity.Length());
        }
    }

    [Fact]
    public void OffADropTheCarFliesAndLandsOnItsWheels()
    {
        // Ground 3 m high on the first ten columns of 4 m pixels and 0 beyond, 256 by 64 m
        // overall.
        float[,] heights = new float[64, 16];
        for (int x = 0; x < 10; x++)
            for (int y = 0; y < 16; y++)
                heights[x, y] = 3;
        Track drop = new Track(heights, 4f);
        Car car = Place(0, drop, 10, 32);
        bool flew = false;
        car.Physics.Gas = 1;
        for (int i = 0; i < 300; i++)
        {
            car.Update(drop, Dt);
            // A step counts as flying only when all four wheels are off the ground at once.
            flew |= car.Physics.Wheels.TrueForAll(w => w.Fly);
        }
        Assert.True(flew);
        // After 300 steps (5 s) the car must be past x = 60 m, back on all its wheels and upright
        // to within about 18 degrees.
        Assert.True(car.Physics.Position.X > 60);
        Assert.All(car.Physics.Wheels, w => Assert.False(w.Fly));
        Assert.True(car.Physics.CarUpVector.Z > 0.95f);
    }

    [Fact]
    public void TractionControlCutsTheGasOfASlippingDriveWheel()
    {
        foreach (bool tc in new[] { true, false })
        {
            // Car 1 is the rear-wheel drive with traction control, as the last test checks.
            Car car = Place(1, Flat, 40, 128);
            car.Physics.TractionControl = tc;
            // One step of full gas from rest makes the first drive wheel skid either way; Run
            // leaves the gas at 1 for the next Update.
            Run(car, Flat, Dt, 1, 0, 0);
            Wheel rear = car.Physics.DriveWheels[0];
            Assert.True(rear.Skid);
            car.Update(Flat, Dt);
            // with traction control the wheel got no gas this step, so it grips again
            Assert.Equal(!tc, rear.Skid);
        }
    }

    [Fact]
    public void EachShippedCarFileLoadsAndSavesBackToTheSameBytes()
    {
        for (int n = 0; n < 2; n++)
        {
            byte[] data = CarFile(n);
            Car car = new Car(null, null, data);
            // Save must give back the file byte for byte.
            Assert.Equal(data, car.Save());
            Assert.Equal(4, car.Physics.Wheels.Count);
        }
        // the two cars differ in drive: four-wheel and rear-wheel
        Assert.Equal((int)CarDrive.FourWheels, Place(0, Flat, 100, 100).Physics.Drive);
        Assert.Equal((int)CarDrive.RearWheelsTC, Place(1, Flat, 100, 100).Physics.Drive);
    }
}
