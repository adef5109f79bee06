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
        public const float Grip = 1f; // Коэффициент трения шины
        public const float SlipSpeed = 0.5f; // Скорость скольжения, при которой шина даёт всё сцепление
        public const float Inertia = 5f; // Момент инерции колеса в воздухе

        public Vector3 Position; // Точка крепления подвески при полном ходе, в осях машины
        public Vector3 Direction = -Vector3.UnitZ; // Направление хода подвески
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
        /// Сила земли на машину в мировых осях: DownForce по нормали, тяга и тормоз вдоль качения,
        /// боковая сила поперёк; касательная часть ограничена сцеплением Grip * DownForce.
        /// </summary>
        public Vector3 Update(float _Gas, float _Brake, Vector3 _ContactVelocity, Vector3 _RollingDirection, float _Dt)
        {
            Vector3 n = SurfaceNormal;
            Vector3 f = Vector3.Normalize(_RollingDirection - n * Vector3.Dot(_RollingDirection, n));
            Vector3 s = Vector3.Cross(n, f);
            float vf = Vector3.Dot(_ContactVelocity, f);
            float vs = Vector3.Dot(_ContactVelocity, s);
            float grip = Grip * DownForce;

            // Мощность даёт силу P / v; на месте её ограничивает сцепление.
            float drive = Drive && !Frame ? _Gas / Math.Max(Math.Abs(vf), 1f) : 0;
            // Тормоз (а каркасная точка - трение) против скорости качения, без разворота на месте.
            float brake = (Frame ? grip : _Brake) * MathHelper.Clamp(vf / SlipSpeed, -1, 1);
            Vector2 t = new Vector2(drive - brake, -grip * vs / SlipSpeed);

            Skid = Math.Abs(drive) > grip;
            SkidTangent = t.Length() > grip;
            if (SkidTangent)
                t *= grip / t.Length();

            Spin = vf / R;
            Angle += Spin * _Dt;
            return n * DownForce + f * t.X + s * t.Y;
        }

        /// <summary>
        /// Колесо в воздухе: газ раскручивает ведущее колесо, тормоз останавливает.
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
    /// Настройки колеса для файла машины; порядок полей задаёт формат файла.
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
