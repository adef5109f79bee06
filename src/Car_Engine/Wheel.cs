using System;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    public enum CarDrive
    {
        FourWheels = 0,
        FrontWheels = 1,
        RearWheelsTC = 2
    }

    public class Wheel
    {
        public const float Grip = 1f; // tyre friction coefficient: grip = Grip * DownForce
        public const float SlipSpeed = 0.5f; // sliding speed (m/s) at which the tyre gives its full grip
        public const float SpinGrip = 0.9f; // share of the side grip that a spinning (Skid) wheel keeps
        public const float TorqueSpeed = 20f; // speed (m/s) below which the engine's force stops growing
        public const float Inertia = 5f; // wheel inertia while in the air

        public Vector3 Position; // suspension mount at full extension, car axes
        public Vector3 Direction = -Vector3.UnitZ; // suspension travel, car axes
        public float R = 0.3f;
        public float Angle, Spin;
        public bool Steering, Drive, Frame;
        public float Elasticity, Damping;
        public float Suspension, SuspensionVelocity, DownForce;
        public bool Fly, Skid, SkidTangent;
        public Vector3 SurfaceNormal = Vector3.UnitZ;
        public Vector3 WheelSuspensionDirection;
        public float Z;

        /// <summary>
        /// Force of the ground on the car, world axes: DownForce along the surface normal, drive and brake
        /// along the rolling direction, a side force across it; the last two share the grip Grip * DownForce.
        /// </summary>
        public Vector3 Update(float _Gas, float _Brake, Vector3 _ContactVelocity, Vector3 _RollingDirection, float _Dt)
        {
            Vector3 n = SurfaceNormal;
            Vector3 f = Vector3.Normalize(_RollingDirection - n * Vector3.Dot(_RollingDirection, n));
            Vector3 s = Vector3.Cross(n, f);
            float vf = Vector3.Dot(_ContactVelocity, f);
            float vs = Vector3.Dot(_ContactVelocity, s);
            float grip = Grip * DownForce;

            // Power P gives the force P / v; below TorqueSpeed it stays at P / TorqueSpeed (the torque limit)
            float drive = Drive ? _Gas / Math.Max(Math.Abs(vf), TorqueSpeed) : 0;
            // Brake against the rolling speed, fading out at rest; a frame point slides with its full grip
            float brake = (Frame ? grip : _Brake) * MathHelper.Clamp(vf / SlipSpeed, -1, 1);
            float side = -grip * vs / SlipSpeed;

            // Side force first (a spinning wheel holds less), the rolling force gets the rest of the grip
            Skid = Math.Abs(drive) > grip;
            float sideGrip = Skid ? SpinGrip * grip : grip;
            SkidTangent = Math.Abs(side) > sideGrip;
            side = MathHelper.Clamp(side, -sideGrip, sideGrip);
            float rollGrip = (float)Math.Sqrt(grip * grip - side * side);
            float roll = MathHelper.Clamp(drive - brake, -rollGrip, rollGrip);

            Spin = vf / R;
            Angle += Spin * _Dt;
            return n * DownForce + f * roll + s * side;
        }

        /// <summary>
        /// A wheel in the air: gas spins a drive wheel up, the brake stops it.
        /// </summary>
        public void LightUpdate(float _Gas, float _Brake, float _Dt)
        {
            if (Drive)
                Spin += _Gas / Math.Max(Math.Abs(Spin), 10f) / Inertia * _Dt;
            Spin -= Math.Sign(Spin) * Math.Min(Math.Abs(Spin), _Brake * R / Inertia * _Dt);
            Angle += Spin * _Dt;
        }
    }

    /// <summary>
    /// A wheel's set-up in a car file; the field order is the file format (bools marshal as 4 bytes).
    /// </summary>
    public struct WheelData
    {
        public Vector3 Position;
        public Vector3 Direction;
        public float R;
        public float Elasticity;
        public float Damping;
        public bool Steering;
        public bool Drive;
        public bool Frame;

        public WheelData(Wheel _Wheel)
        {
            Position = _Wheel.Position;
            Direction = _Wheel.Direction;
            R = _Wheel.R;
            Elasticity = _Wheel.Elasticity;
            Damping = _Wheel.Damping;
            Steering = _Wheel.Steering;
            Drive = _Wheel.Drive;
            Frame = _Wheel.Frame;
        }

        public void ApplyToWheel(Wheel _Wheel)
        {
            _Wheel.Position = Position;
            _Wheel.Direction = Direction;
            _Wheel.R = R;
            _Wheel.Elasticity = Elasticity;
            _Wheel.Damping = Damping;
            _Wheel.Steering = Steering;
            _Wheel.Drive = Drive;
            _Wheel.Frame = Frame;
        }

        public byte[] Save()
        {
            return StructManager.StructToArray(this);
        }

        public static WheelData Load(byte[] _Data)
        {
            return (WheelData)StructManager.ArrayToStruct(_Data, typeof(WheelData));
        }
    }
}
