using Microsoft.Xna.Framework;

namespace Car_Engine
{
    /// <summary>
    /// One replay record holds the raw input bytes and a pose. N is how many frames the record
    /// covers.
    /// </summary>
    public struct CarUpdateState
    {
        public byte Gas;
        public byte Brake;
        public byte WheelsAngle;

        public bool TractionControl, ABS;

        public Vector3 Position;
        public Quaternion Rotation;

        public int N;

        public CarUpdateState(CarPhysics _Car)
        {
            Gas = _Car.gas;
            WheelsAngle = _Car.wa;
            Brake = _Car.brake;
            // TractionControl is saved with its disable flag already folded in.
            TractionControl = _Car.TractionControl && !_Car.TractionControl_Disable;
            ABS = _Car.ABS;
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            N = 1;
        }

        public CarUpdateState(CarPhysics _Car, int _OldN)
        {
            Gas = _Car.gas;
            WheelsAngle = _Car.wa;
            Brake = _Car.brake;
            TractionControl = _Car.TractionControl && !_Car.TractionControl_Disable;
            ABS = _Car.ABS;
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            N = _OldN + 1;
        }

        public bool TryUpdate(CarPhysics _Car)
        {
            // The record goes on while the steering and gas bytes stay the same.
            if (WheelsAngle != _Car.wa) return false;
            if (Gas != _Car.gas) return false;
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            N++;
            return true;
        }

        /// <summary>
        /// A fixed constant that is never compared against Marshal.SizeOf.
        /// </summary>
        public static int GetSize()
        {
            return 228;
        }
    }
}
