/*
 * One replay record: the raw input bytes, the effective aid flags and the car's pose, with N
 * counting consecutive simulation steps that share these inputs. CarRaceState creates one when
 * inputs change and extends the last one otherwise, so the pose stored is the one from the
 * record's latest step.
 */
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    public struct CarUpdateState
    {
        public byte Gas;
        public byte Brake;
        public byte WheelsAngle;

        /// <summary>
        /// TractionControl stores the effective state, on only when enabled and not disabled.
        /// </summary>
        public bool TractionControl, ABS;

        public Vector3 Position;
        /// <summary>
        /// Stored as a quaternion built from CarRotation, not as the matrix.
        /// </summary>
        public Quaternion Rotation;

        public int N;

        public CarUpdateState(CarPhysics _Car)
        {
            Gas = _Car.gas;
            WheelsAngle = _Car.wa;
            Brake = _Car.brake;
            TractionControl = _Car.TractionControl && !_Car.TractionControl_Disable;
            ABS = _Car.ABS;
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            // A new record starts as one step.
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
            // Continues the step count of the record it replaces.
            N = _OldN + 1;
        }

        /// <summary>
        /// Returns false on any input or aid change, meaning a new record is needed; otherwise it
        /// refreshes the pose and counts one more step.
        /// </summary>
        public bool TryUpdate(CarPhysics _Car)
        {
            if (WheelsAngle != _Car.WheelsAngle) return false;
            if (Gas != _Car.Gas) return false;
            // Brake and the aids are kept as they are, so any change in them starts a new record.
            if (Brake != _Car.brake || ABS != _Car.ABS || TractionControl != (_Car.TractionControl && !_Car.TractionControl_Disable)) return false;
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            N++;
            return true;
        }

        public static int GetSize()
        {
            return 228;
        }
    }
}
