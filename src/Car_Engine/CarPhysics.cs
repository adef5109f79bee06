/*
 * Simulates a car body on a height-field track. Each step it probes every wheel's suspension
 * against the track and adds the force each grounded wheel returns to gravity, air drag and
 * downforce. It then integrates velocity, angular velocity, position and the rotation matrix over
 * _Dt. Driver inputs are held as bytes (wa, gas, brake) and read as floats through WheelsAngle,
 * Gas and Brake. UpdateMatrixs relies on WheelsCount, WWheels and CarWorld, which Update
 * refreshes, so Update must run first; the direction vectors Update derives at its end are the
 * ones the next Update steers and applies downforce with.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace Car_Engine
{
    public class CarPhysics
    {
        #region Auto-Properties

        /// <summary>
        /// The M-prefixed properties only pass through to the public fields named without the
        /// prefix and add no checks.
        /// </summary>
        public List<Wheel> MWheels
        {
            get { return Wheels; }
            set { Wheels = value; }
        }

        public float MM
        {
            get { return M; }
            set { M = value; }
        }

        public Vector3 MI
        {
            get { return I; }
            set { I = value; }
        }

        public float MAirResistance
        {
            get { return AirResistance; }
            set { AirResistance = value; }
        }

        public float MAirDownForce
        {
            get { return AirDownForce; }
            set { AirDownForce = value; }
        }

        public float MEnginePower
        {
            get { return EnginePower; }
            set { EnginePower = value; }
        }

        #endregion

        /// <summary>
        /// Every wheel, frame points included; the constructor stores the caller's list reference,
        /// so both sides see the same list.
        /// </summary>
        public List<Wheel> Wheels;
        /// <summary>
        /// These filtered lists are rebuilt by UpdateWheelParams only when their counts change, so
        /// a flag change that leaves a count the same keeps the old contents.
        /// </summary>
        public List<Wheel> WWheels = new List<Wheel>(); // Колёса без каркасных точек
        public List<Wheel> SteeringWheels = new List<Wheel>();
        public List<Wheel> DriveWheels = new List<Wheel>();

        public int WheelsCount, SteeringWheelsCount, DriveWheelsCount;

        /// <summary>
        /// Yaw of the car in the XY plane, taken from the rotation's Right row at the end of
        /// Update.
        /// </summary>
        public float CarRotationZ;

        /// <summary>
        /// Car forward turned by WheelsAngle radians about the car's Z axis; steering wheels use it
        /// as their rolling direction in the next Update.
        /// </summary>
        public Vector3 WheelDirection;
        // Параметры физики машины
        public float M = 1000; // Масса машины
        /// <summary>
        /// Angular acceleration is MT divided by this component-wise, in the car's own frame.
        /// </summary>
        public Vector3 I = new Vector3(1000); // Момент инерции машины

        /// <summary>
        /// The setter changes only X and Y; Z is kept.
        /// </summary>
        public Vector2 Position2D
        {
            get { return new Vector2(Position.X, Position.Y); }
            set
            {
                Position.X = value.X;
                Position.Y = value.Y;
            }
        }

        public Vector3 Position;
        public Vector3 Angless;

        public Vector3 Acceleration;
        public Vector3 AngleAcceleration;

        /// <summary>
        /// First step length of the suspension search in UpdateWheelParams; later steps halve, so
        /// the probe can travel less than 2 * H in total.
        /// </summary>
        public float H = 0.7f; // размер подвески

        public float G = 9.8f; // Ускорение свободного падения

        public float AirResistance = 0.294f; // Сопротивление воздуха

        public float AirDownForce = 2; // Прижимная сила от воздуха

        public float EnginePower = 500; // Мощность двигателя

        /// <summary>
        /// Index 0 holds CarWorld, then one matrix per entry of WWheels, in the same order.
        /// </summary>
        public List<Matrix> Worlds = new List<Matrix>(); // Матрицы для прорисовки колёс

        public Matrix CarRotation = Matrix.Identity; // Матрица направления машины
        public Matrix WheelRotation = Matrix.Identity; // Матрица направления колёс
        public Matrix CarWorld = Matrix.Identity; // Матрица машины

        public Vector3 CarDirection = Vector3.UnitX; // Вектор направления машины
        public Vector3 CarRight = Vector3.UnitY; // Вектор вправо машины
        public Vector3 CarUpVector = Vector3.UnitZ; // Вектор вверх машины
        public Vector3 Velocity  = Vector3.Zero; // Скорость машины
        public Vector3 AngleVelocity = Vector3.Zero; // Угловая скорость машины

        /// <summary>
        /// TractionControl zeroes drive on wheels flagged Skid, and ABS zeroes braking on wheels
        /// flagged SkidTangent; both act in Update.
        /// </summary>
        public bool TractionControl = true; // Контроль проскальзования
        public bool ABS = true; // Контроль заноса

        public CarPhysics(List<Wheel> _Weels)
        {
            Wheels = _Weels;
        }

        /// <summary>
        /// Besides stopping motion, Gas = 0 stores gas 127 and releases the brake through SetGas,
        /// and WheelsAngle = 0 stores wa 127 (127 + 0.001 * 128 truncates to 127).
        /// </summary>
        public void VelocityZero()
        {
            Velocity = Vector3.Zero;
            AngleVelocity = Vector3.Zero;
            for (int I = 0; I < Wheels.Count; I++)
            {
                Wheels[I].Spin = 0;
                Wheels[I].Angle = 0;
            }
            Gas = 0;
            WheelsAngle = 0;
        }

        /// <summary>
        /// These bytes are what CarUpdateState records and compares, so replays see the inputs at
        /// byte precision.
        /// </summary>
        public byte wa; //Угол поворота колёс
        public byte gas; //Газ
        public byte brake; //Тормоз

        public float egas;
        public float ebrack;

        /// <summary>
        /// Угол поворота колёс
        /// </summary>
        public float WheelsAngle
        {
            // 127 reads as exactly 0; the range is -127/128 (wa 0) to 1 (wa 255).
            get { return (wa - 127) / 128f; }
            set { SetWheelsAngle(value); }
        }
        /// <summary>
        /// Газ
        /// </summary>
        public float Gas
        {
            get
            {
                return (gas - 127) / 128f;
            }
            set
            {
                // Setting Gas inside -1..1 also sets Brake to 0.
                SetGas(value);
            }
        }
        /// <summary>
        /// Тормоз
        /// </summary>
        public float Brake
        {
            // Unlike gas and wa, brake has no neutral offset: 0..255 maps to 0..1.
            get { return brake / 255f; }
            set { SetBrake(value); }
        }

        void SetGas(float _Gas)
        {
            // Inputs above 1 clamp to 255 and inputs at -1 or below clamp to 0.
            if (_Gas > 1)
            {
                gas = 255;
                return;
            }
            if (_Gas <= -1)
            {
                gas = 0;
                return;
            }
            // Maps -1..1 onto 0..255 with 127 as neutral; 0.5 gives 191. Releasing the brake
            // happens only on this in-range path, so a clamped value above 1 or at -1 and below
            // leaves the brake as it was.
            gas = (byte)(127f + _Gas * 128f);
            brake = 0;
        }

        void SetBrake(float _Brake)
        {
            if (_Brake < 0) { brake = 0; return; }
            if (_Brake > 1) { brake = 255; return; }
            // Truncates: 0.5 gives 127.5, stored as 127.
            brake = (byte)(_Brake * 255f);
        }

        void SetWheelsAngle(float _Angle)
        {
            // The shift happens before clamping: 0 gives 127, 0.5 gives 191, 1 becomes 1.001 and
            // clamps to 255, and -1 becomes -0.999, which maps to -0.872 and truncates to 0.
            _Angle += 0.001f;
            if (_Angle > 1) { wa = 255; return; }
            if (_Angle < -1) { wa = 0; return; }
            wa = (byte)(127f + _Angle * 128f);
        }

        public bool TractionControl_Disable = false;

        /// <summary>
        /// Overwritten in every UpdateWheelParams, so a value set from outside lasts only until the
        /// next Update.
        /// </summary>
        public int Drive = (int)CarDrive.FourWheels; // 0 - Full, 1 - Front, 2 - Rear

        public long LastUpdateTime;

        /// <summary>
        /// Обновление трения колёс
        /// </summary>
        void UpdateWheelParams(Track _Track, float _Dt)
        {
            // Recounts wheel roles and picks Drive: it starts as FourWheels, becomes RearWheelsTC
            // when a non-frame wheel at positive X is not driven and FrontWheels when one at
            // negative X is not driven, and the last matching wheel wins.
            WheelsCount = 0;
            SteeringWheelsCount = 0;
            DriveWheelsCount = 0;
            Drive = (int)CarDrive.FourWheels;
            for (int I = 0; I < Wheels.Count; I++)
            {
                if (!Wheels[I].Frame)
                {
                    WheelsCount++;
                    if (Wheels[I].Position.X > 0 && !Wheels[I].Drive)
                        Drive = (int)CarDrive.RearWheelsTC;
                    if (Wheels[I].Position.X < 0 && !Wheels[I].Drive)
                        Drive = (int)CarDrive.FrontWheels;
                }
                if (Wheels[I].Steering)
                    SteeringWheelsCount++;
                if (Wheels[I].Drive)
                    DriveWheelsCount++;
            }
            if (WWheels.Count != WheelsCount)
            {
                WWheels = new List<Wheel>();
                for (int I = 0; I < Wheels.Count; I++)
                    if (!Wheels[I].Frame)
                        WWheels.Add(Wheels[I]);

            }
            if (SteeringWheels.Count != SteeringWheelsCount)
            {
                SteeringWheels = new List<Wheel>();
                for (int I = 0; I < Wheels.Count; I++)
                    if (Wheels[I].Steering)
                        SteeringWheels.Add(Wheels[I]);
            }
            if (DriveWheels.Count != DriveWheelsCount)
            {
                DriveWheels = new List<Wheel>();
                for (int I = 0; I < Wheels.Count; I++)
                    if (Wheels[I].Drive)
                        DriveWheels.Add(Wheels[I]);
            }
            // Probes each wheel along its direction to find ground contact, suspension travel and
            // the spring force.
            for (int I = 0; I < Wheels.Count; I++)
            {
                // wd is the wheel's Direction turned by the car's rotation only, with no
                // translation.
                Vector3 wd = Vector3.Transform(Wheels[I].Direction, CarRotation);
                Wheels[I].WheelSuspensionDirection = -wd;
                // The probe starts at the mount point, so its depth below the surface is
                // independent of last step's Suspension.
                Vector3 probe = GetWheelPosition3DSuspension(I);
                Vector3 start = probe;
                float heigh = _Track.GetHeigh(new Vector2(probe.X, probe.Y));

                // Нет столкновения
                if (probe.Z > heigh)
                {
                    // Mount point above the ground: the wheel is airborne and its contact state is
                    // cleared, though SuspensionVelocity is kept.
                    Wheels[I].DownForce = 0;
                    Wheels[I].Fly = true;
                    Wheels[I].Skid = false;
                    Wheels[I].Suspension = 0;
                    continue;
                }

                // Столкновение
                int divider = 1, sign = -1;
                // Bisection along wd: it steps against wd while below the surface and along wd
                // while above, with lengths H, H/2, ..., H/512, which is ten steps before divider
                // reaches 1024.
                int max = 1000;
                heigh = _Track.GetHeigh(new Vector2(probe.X, probe.Y));
                do
                {
                    probe += sign * wd * H / divider;
                    divider *= 2;
                    heigh = _Track.GetHeigh(new Vector2(probe.X, probe.Y));
                    if (probe.Z > heigh) sign = 1; else sign = -1;
                }
                while (divider < max);

                // Z is replaced by the track height, so end lies on the surface under the last
                // probe.
                Vector3 end = new Vector3(probe.X, probe.Y, heigh);
                // На самом деле определение колесу нормали не нужно,
                // он может быть приближен к обычному кругу

                Wheels[I].SurfaceNormal = _Track.GetNormal(new Vector2(probe.X, probe.Y));
                // Предварительное отсечение
                if (Vector3.Dot(Wheels[I].SurfaceNormal, wd) > 0)
                {
                    // A surface normal pointing along wd counts as no contact, and the wheel is
                    // treated as airborne.
                    Wheels[I].DownForce = 0;
                    Wheels[I].Fly = true;
                    Wheels[I].Skid = false;
                    Wheels[I].Suspension = 0;
                    continue;
                }

                Wheels[I].Z = heigh;

                float oldSuspension = Wheels[I].Suspension;

                // Suspension is the offset from the contact point to the mount point measured
                // along wd.
                Wheels[I].Suspension = Vector3.Dot(start - end, wd);
                // After Suspension was reset to 0, the old value is not used, so landing does not
                // turn the whole travel from 0 into one step's velocity.
                if (oldSuspension != 0)
                {
                    Wheels[I].SuspensionVelocity = (Wheels[I].Suspension - oldSuspension) / _Dt;
                }

                // Spring plus damper: with Suspension 0.1, Elasticity 20000 and SuspensionVelocity
                // 0, DownForce is 2000.
                Wheels[I].DownForce = Wheels[I].Suspension * Wheels[I].Elasticity;
                Wheels[I].DownForce += Wheels[I].SuspensionVelocity * Wheels[I].Damping;

                // Only a positive force keeps contact. A force that would pull the wheel down
                // resets it to airborne with zero suspension and velocity.
                if (Wheels[I].DownForce > 0)
                {
                    Wheels[I].Fly = false;
                    continue;
                }

                Wheels[I].DownForce = 0;
                Wheels[I].Suspension = 0;
                Wheels[I].SuspensionVelocity = 0;
                Wheels[I].Fly = true;
                Wheels[I].Skid = false;
            }
        }

        /// <summary>
        /// Обновление состояния машины
        /// </summary>
        public void Update(Track _Track,
            float _Dt)
        {
            // Определяем количество ведущих колёс
            int DriveWheelsc = 0;
            // This count divides the engine force in the wheel loop.
            for (int I = 0; I < Wheels.Count; I++)
                if (Wheels[I].Drive)
                    DriveWheelsc++;

            // Обновляем массив столкновений
            UpdateWheelParams(_Track, _Dt);
            float wheelGas, wheelBrake;

            // F starts as gravity along world -Z, and torque MT is gathered in the car's local
            // frame.
            Vector3 F = new Vector3(0, 0, -M * G);
            Vector3 MT = Vector3.Zero;
            Vector3 BFA = Vector3.Zero; //Boost For Angle - увеличиватель кручения
            // Converts each world-space wheel force back into the car frame for the torque sum.
            Matrix InvertCarMatrix = Matrix.Invert(CarRotation);

            for (int i = 0; i < Wheels.Count; i++)
            {
                // The engine force is split evenly over the driven wheels, and the brake force is
                // scaled from Brake.
                wheelGas = Gas * EnginePower * 735.5f / DriveWheelsc;
                wheelBrake = Brake * 4000.0f;
                if (Wheels[i].Skid && TractionControl && !TractionControl_Disable) wheelGas = 0;
                if (Wheels[i].SkidTangent && ABS) wheelBrake = 0;
                if (Wheels[i].Drive)
                {
                    // wheelGas / (EnginePower * 735.5) * DriveWheelsc equals Gas unless traction
                    // control zeroed it, so egas creeps 0.1% per driven wheel per step toward Gas,
                    // or toward 0 while skidding.
                    egas = MathHelper.Lerp(egas, (wheelGas / (EnginePower * 735.5f)) * DriveWheelsc, 0.001f);
                }
                // Airborne wheels still update with the inputs but add no force to the body.
                if (Wheels[i].Fly)
                {
                    Wheels[i].LightUpdate(wheelGas, wheelBrake, _Dt);
                    continue;
                }
                // Contact-point velocity is v + w x r, with the lever arm P rotated into world
                // space.
                Vector3 P = Vector3.Transform(Wheels[i].Position, CarRotation);
                Vector3 W = AngleVelocity;
                Vector3 WVR = Vector3.Cross(W, P);
                Vector3 LV = Velocity + WVR;

                Vector3 RD = Vector3.Zero;

                // Steering wheels roll along last step's WheelDirection; the others roll along
                // CarDirection.
                if (Wheels[i].Steering)
                    RD = WheelDirection;
                else
                    RD = CarDirection;
                Vector3 R = Wheels[i].Update(wheelGas, wheelBrake, LV, RD, _Dt);
                F += R;
                // The lever arm uses the compressed wheel position, Position - Direction *
                // Suspension.
                Vector3 BFART = Vector3.Transform(Wheels[i].Position - Wheels[i].Direction * Wheels[i].Suspension, CarRotation);
                BFA += Vector3.Cross(BFART, R);
                // R is reused: after this line it is in the car frame, and the torque it adds is
                // in car coordinates to match I.
                R = Vector3.Transform(R, InvertCarMatrix);
                MT += Vector3.Cross(Wheels[i].Position - Wheels[i].Direction * Wheels[i].Suspension, R);
            }
            // The normalized velocity is only used inside the nonzero-speed branch, so a
            // stationary car gets no drag or downforce.
            Vector3 _AV = Velocity;
            _AV.Normalize();
            Vector3 AR = Vector3.Zero;
            Vector3 ADF = Vector3.Zero;
            if (Velocity.Length() != 0)
            {
                // Drag opposes velocity and grows with speed squared: at 20 m/s with 0.294 its
                // magnitude is 117.6.
                AR -= _AV * AirResistance * Velocity.LengthSquared();
                // AFR is the part of the drag along the car's forward axis. Downforce acts only
                // when that part is positive and pushes along -CarUpVector: 117.6 * 2 = 235.2 when
                // heading straight.
                float AFR = Vector3.Dot(CarDirection, -AR);
                if (AFR > 0)
                    ADF = -AFR * CarUpVector * AirDownForce;
            }

            F += AR;
            F += ADF;
            // Velocity is updated first and position then uses the new velocity.
            Acceleration = F / M;
            // Angular acceleration is computed in the car frame and then rotated into world space,
            // where AngleVelocity is kept.
            AngleAcceleration = MT / I;
            AngleAcceleration = Vector3.Transform(AngleAcceleration, CarRotation);
            Velocity += Acceleration * _Dt;
            AngleVelocity += AngleAcceleration * _Dt;
            Position += Velocity * _Dt;
            Vector3 TheR = AngleVelocity * _Dt;
            // Post-multiplying applies the X, Y and Z turns by AngleVelocity * _Dt one after
            // another about world axes.
            CarRotation *= Matrix.CreateRotationX(TheR.X);
            CarRotation *= Matrix.CreateRotationY(TheR.Y);
            CarRotation *= Matrix.CreateRotationZ(TheR.Z);
            Vector3 right = CarRotation.Right;
            CarRotationZ = (float)Math.Atan2(right.Y, right.X);
            // The steering turn is applied in the car frame before the car's rotation.
            WheelRotation = Matrix.CreateRotationZ(WheelsAngle) * CarRotation;
            CarWorld = CarRotation * Matrix.CreateTranslation(Position);
            CarDirection = Vector3.Transform(new Vector3(1, 0, 0), CarRotation);
            CarUpVector = Vector3.Transform(new Vector3(0, 0, 1), CarRotation);
            CarRight = Vector3.Transform(new Vector3(0, 1, 0), CarRotation);
            WheelDirection = Vector3.Transform(new Vector3(1, 0, 0), WheelRotation);
        }

        /// <summary>
        /// Обновление матриц отображения
        /// </summary>
        public void UpdateMatrixs()
        {
            // Resizes Worlds to WheelsCount + 1, the body plus each non-frame wheel.
            while (Worlds.Count < WheelsCount + 1)
                Worlds.Add(new Matrix());
            while (Worlds.Count > WheelsCount + 1)
                Worlds.RemoveAt(Worlds.Count - 1);
            Worlds[0] = CarWorld;

            for (int i = 0; i < WWheels.Count; i++)
            {
                Matrix w;
                // Wheel matrix order: spin about Y by Angle, scale by R, mirror Y for wheels at
                // negative Y, steer if Steering, move to the compressed position lowered by R
                // along Direction, then apply CarWorld.
                w = Matrix.CreateRotationY(WWheels[i].Angle);
                w *= Matrix.CreateScale(WWheels[i].R);
                if (WWheels[i].Position.Y < 0)
                    w *= Matrix.CreateScale(new Vector3(1, -1, 1));
                if (WWheels[i].Steering)
                    w *= Matrix.CreateRotationZ(WheelsAngle);
                w *= Matrix.CreateTranslation(WWheels[i].Position - WWheels[i].Direction * (WWheels[i].Suspension + WWheels[i].R));
                w *= CarWorld;
                Worlds[i + 1] = w;
            }
        }

        /// <summary>
        /// The world XY of the wheel at its compressed position.
        /// </summary>
        public Vector2 GetWheelPosition2D(int _I)
        {
            Vector3 p = GetWheelPosition3D(_I);
            return new Vector2(p.X, p.Y);
        }

        public Vector3 GetWheelPosition3D(int _I)
        {
            // Rebuilt from CarRotation and Position rather than read from CarWorld, so it reflects
            // these fields as they are now.
            Matrix m = CarRotation * Matrix.CreateTranslation(Position); // Общая матрица
            return Vector3.Transform(Wheels[_I].Position
                                     - Wheels[_I].Direction * Wheels[_I].Suspension, m);
        }

        /// <summary>
        /// The mount point in world space, ignoring suspension travel; UpdateWheelParams starts its
        /// probe here.
        /// </summary>
        public Vector3 GetWheelPosition3DSuspension(int _I)
        {
            Matrix m = CarRotation * Matrix.CreateTranslation(Position); // Общая матрица
            return Vector3.Transform(Wheels[_I].Position, m);
        }

        public float GetWheelAngle(int _I)
        {
            // Heading in the XY plane only: pitch and roll are ignored, and steering wheels add
            // WheelsAngle.
            float a = (float)Math.Atan2(CarDirection.Y, CarDirection.X);
            return a + (Wheels[_I].Steering ? WheelsAngle : 0);
        }
    }
}
