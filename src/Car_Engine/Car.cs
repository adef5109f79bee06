/*
 * Turns waypoints, touch, mouse, accelerometer tilt and recorded replay states into gas, brake and
 * steering values on a car's physics, and stores a car's setup as bytes. Autopilot, CarControls
 * and CarControlsCasual each write into Car.Physics, and Car.Update then steps the physics and
 * passes the old and new positions to the race state. UpdateReplay feeds recorded controls into
 * the same physics step and snaps the car back onto the recorded pose. Save and Load use
 * length-prefixed chunks in a fixed order: chunk 0 is render data, chunk 1 is physics data, and
 * every later chunk is one wheel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    /// <summary>
    /// Waypoint with its own gas and brake. Autopilot treats the point as reached once the car is
    /// closer to Position than R.
    /// </summary>
    public struct AutopilotMovePoint
    {
        public Vector2 Position;
        public float R;
        public float Gas;
        public float Brake;
        public AutopilotMovePoint(Vector2 _Position, float _R, float _Gas, float _Brake)
        {
            Position = _Position;
            R = _R;
            Gas = _Gas;
            Brake = _Brake;
        }

        /// <summary>
        /// Clamps the point into its working ranges: Gas to [-1, 1], Brake to [0, 1] and R to [0.3,
        /// 30]. For example, Gas 1.5 becomes 1 and R 0 becomes 0.3.
        /// </summary>
        public void Recovery()
        {
            if (Gas > 1f)
            {
                Gas = 1f;
            }
            if (Gas < -1f)
            {
                Gas = -1f;
            }
            if (Brake > 1f)
            {
                Brake = 1f;
            }
            if (Brake < 0f)
            {
                Brake = 0f;
            }
            if (R < 0.3f)
            {
                R = 0.3f;
            }
            if (R > 30f)
            {
                R = 30f;
            }
        }
    }

    /// <summary>
    /// Steers toward Points[CurrentPoint] and loops the route forever. CurrentPoint must stay a
    /// valid index into Points.
    /// </summary>
    public class Autopilot
    {
        public List<AutopilotMovePoint> Points = new List<AutopilotMovePoint>();
        public int CurrentPoint = 0;

        public void Update(Car _Car)
        {
            if (Points.Count == 0)
            {
                return;
            }
            // Advances at most one point per call, even if the next point is also inside its
            // radius, and wraps to 0 so the route repeats.
            if (Vector2.Distance((Points[CurrentPoint].Position), _Car.Physics.Position2D) < Points[CurrentPoint].R)
            {
                CurrentPoint++;
                if (CurrentPoint >= Points.Count)
                {
                    CurrentPoint = 0;
                }
            }
            Vector2 Wto = Points[CurrentPoint].Position - (_Car.Physics.Position2D);

            Vector2 CeDir = new Vector2(_Car.Physics.CarDirection.X, _Car.Physics.CarDirection.Y);
            Wto.Normalize();
            CeDir.Normalize();
            // Acos gives the unsigned angle between the direction to the target and the car
            // heading, and the sign of the 2D cross product picks the side. Facing (1,0) with the
            // target at (0,1): dot 0 gives π/2, cross -0*0 + 1*1 = 1, so the angle is +π/2. A
            // target exactly behind gives cross 0, so Sign returns 0 and the steering is 0.
            float Angle = (float)Math.Acos(Vector2.Dot(Wto, CeDir)) * Math.Sign(-Wto.X * CeDir.Y + Wto.Y * CeDir.X);
            // Heading straight at the point, the dot can round just above 1 and Acos gives NaN.
            if (float.IsNaN(Angle))
                Angle = 0;

            // Steering is set to the full angle with no limit applied here.
            _Car.Physics.WheelsAngle = Angle;

            // Gas and brake come from the point just chosen, which may be the one advanced to on
            // this call.
            _Car.Physics.Gas = Points[CurrentPoint].Gas;
            _Car.Physics.Brake = Points[CurrentPoint].Brake;
        }
    }

    public class Car
    {
        public CarPhysics Physics;
        public CarRender Render;
        public CarRaceState State = new CarRaceState();

        public Car(Model _CarModel, Model _WheelModel)
        {
            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(_WheelModel, Matrix.Identity, _CarModel, Matrix.Identity);
        }

        /// <summary>
        /// Builds the car from Save output. It expects render data in chunk 0, physics data in
        /// chunk 1 and wheels from chunk 2 on, so the input needs at least two chunks.
        /// </summary>
        public Car(Model _CarModel, Model _WheelModel, byte[] _Data)
        {
            List<byte[]> Arrays = ListArrayFromArray(_Data);
            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(_WheelModel, Matrix.Identity, _CarModel, Matrix.Identity);
            CarPhysicsData.Load(Arrays[1]).ApplyToCar(Physics);
            CarRenderData.Load(Arrays[0]).ApplyToCarRender(Render);
            for (int i = 2; i < Arrays.Count; i++)
            {
                WheelData d = WheelData.Load(Arrays[i]);
                Wheel w = new Wheel();
                d.ApplyToWheel(w);
                Physics.Wheels.Add(w);
            }
        }

        public void Update(Track _Track, float _Dt)
        {
            // The position is captured before the step so that State sees this frame's movement
            // from OldPos to the new position.
            Vector3 OldPos = Physics.Position;
            Physics.Update(_Track, _Dt);
            State.Update(this, OldPos, Physics.Position, _Track, _Dt);
        }

        /// <summary>
        /// Counts frames spent on the current recorded state. It starts at 1 and resets to 1 on
        /// each advance.
        /// </summary>
        int ReplayFrame = 1;
        public void UpdateReplay(Track _Track, float _Dt)
        {
            if (State.ReplayState == null)
            {
                // On the first call, or after the recording ran out, replay restarts at the first
                // recorded state and the car is put back on the start.
                State.ReplayState = State.CarStates.First;
                _Track.SetCarToStart(Physics, State.TrackForward);
            }
            // Still null means there are no recorded states, so nothing is driven.
            if (State.ReplayState == null)
            {
                return;
            }
            Vector3 OldPos = Physics.Position;
            // The recorded controls go into the lowercase gas, wa and brake fields rather than the
            // Gas, Brake and WheelsAngle members used by live control.
            Physics.gas = State.ReplayState.Value.Gas;
            Physics.wa = (State.ReplayState.Value.WheelsAngle);
            Physics.brake = State.ReplayState.Value.Brake;
            Physics.TractionControl = State.ReplayState.Value.TractionControl;
            Physics.ABS = State.ReplayState.Value.ABS;
            Physics.Update(_Track, _Dt);
            // On the last frame of a recorded state, the simulated pose is replaced with the
            // recorded one after the step. With N = 3, frames 1 and 2 only simulate, frame 3
            // snaps, and then ReplayFrame reaches 4 > 3, so the next state begins. A state with N
            // = 0 never snaps and is left after one frame.
            if (State.ReplayState.Value.N == ReplayFrame)
            {
                Physics.CarRotation = Matrix.CreateFromQuaternion(State.ReplayState.Value.Rotation);
                Physics.Position = State.ReplayState.Value.Position;
            }
            ReplayFrame++;
            if (State.ReplayState.Value.N < ReplayFrame)
            {
                // At the end of the recording Next is null, and the next call restarts from First.
                State.ReplayState = State.ReplayState.Next;
                ReplayFrame = 1;
            }
        }

        /// <summary>
        /// Replaces Physics and Render with new objects and keeps only the two models from the old
        /// Render. Any other state in the old objects is dropped. The chunk layout is the same as
        /// in the byte constructor.
        /// </summary>
        public void Load(byte[] _Data)
        {
            List<byte[]> Arrays = ListArrayFromArray(_Data);
            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(Render.WheelModel, Matrix.Identity, Render.CarModel, Matrix.Identity);
            CarPhysicsData.Load(Arrays[1]).ApplyToCar(Physics);
            CarRenderData.Load(Arrays[0]).ApplyToCarRender(Render);
            for (int i = 2; i < Arrays.Count; i++)
            {
                WheelData d = WheelData.Load(Arrays[i]);
                Wheel w = new Wheel();
                d.ApplyToWheel(w);
                Physics.Wheels.Add(w);
            }
        }

        public void Draw(Track _Track, Matrix _View, Matrix _Proj)
        {
            Render.Draw(Physics, _Track, _View, _Proj);
        }

        public void Draw(Matrix _View, Matrix _Proj, BasicEffect _CarEffect)
        {
            Render.Draw(Physics, _View, _Proj, _CarEffect);
        }

        /// <summary>
        /// Writes chunks in the order Load reads them: render, physics, then one per wheel. With no
        /// wheels the result still has two chunks.
        /// </summary>
        public byte[] Save()
        {
            List<byte[]> Arrays = new List<byte[]>();
            Arrays.Add(new CarRenderData(Render).Save());
            Arrays.Add(new CarPhysicsData(Physics).Save());
            for (int i = 0; i < Physics.Wheels.Count; i++)
            {
                Arrays.Add(new WheelData(Physics.Wheels[i]).Save());
            }
            return ArrayFromListArray(Arrays);
        }

        /// <summary>
        /// Adds a mirrored copy (Y position and Y direction negated) of every wheel that is off the
        /// centre line. MyCount is read first so the copies are not mirrored again on this call.
        /// For wheels at Y = 0.8 and Y = 0, one wheel at -0.8 is added. A second call adds more
        /// copies.
        /// </summary>
        public void CloneWheelsSide()
        {
            int MyCount = Physics.Wheels.Count;
            for (int i = 0; i < MyCount; i++)
            {
                if (Physics.Wheels[i].Position.Y != 0)
                {
                    WheelData D = new WheelData(Physics.Wheels[i]);
                    D.Position.Y = -D.Position.Y;
                    D.Direction.Y = -D.Direction.Y;
                    Wheel NewWheel = new Wheel();
                    D.ApplyToWheel(NewWheel);
                    Physics.Wheels.Add(NewWheel);
                }
            }
        }

        /// <summary>
        /// Each chunk is written as a 4-byte length followed by its bytes. Chunks of 10 and 3 bytes
        /// give 4+10+4+3 = 21 bytes. Only an empty list gives Count 0 and a null result; an empty
        /// chunk still adds 4 bytes.
        /// </summary>
        static byte[] ArrayFromListArray(List<byte[]> _List)
        {
            int Count = 0;
            for (int i = 0; i < _List.Count; i++)
            {
                Count += 4;
                Count += _List[i].Length;
            }
            if (Count == 0)
            {
                return null;
            }
            byte[] B = new byte[Count];
            int Offset = 0;
            for (int i = 0; i < _List.Count; i++)
            {
                IntToByteArray(B, _List[i].Length, Offset);
                Offset += 4;
                Buffer.BlockCopy(_List[i], 0, B, Offset, _List[i].Length);
                Offset += _List[i].Length;
            }
            return B;
        }

        /// <summary>
        /// Reverse of ArrayFromListArray: it reads a length, takes that many bytes, and repeats
        /// until the end of the data.
        /// </summary>
        static List<byte[]> ListArrayFromArray(byte[] _Data)
        {
            List<byte[]> Result = new List<byte[]>();
            int Start = 0;
            while (Start < _Data.Length)
            {
                int Count = BitConverter.ToInt32(_Data, Start);
                Start += 4;
                Result.Add(GetArrayFromArray(_Data, Start, Count));
                Start += Count;
            }
            return Result;
        }

        static byte[] GetArrayFromArray(byte[] _B, int _Start, int _Count)
        {
            byte[] B = new byte[_Count];
            for (int i = 0; i < _Count; i++)
            {
                B[i] = _B[_Start + i];
            }
            return B;
        }

        /// <summary>
        /// Writes the int in BitConverter's machine byte order, the same order ListArrayFromArray
        /// reads with ToInt32.
        /// </summary>
        static void IntToByteArray(byte[] _B, int _I, int _Start)
        {
            byte[] VS = BitConverter.GetBytes(_I);
            for (int i = 0; i < 4; i++)
            {
                _B[_Start + i] = VS[i];
            }
        }
    }

    /// <summary>
    /// Maps touch areas, the mouse and device tilt to gas, brake and steering. It keeps the last
    /// steering angle between frames so that the wheel eases back to centre when released.
    /// </summary>
    public class CarControls
    {
        public bool GasAnalogEnable = true;
        public bool BrakeAnalogEnable = true;
        public bool WheelsAnalogEnable = true;
        public Rectangle GasAnalogRec;
        public Rectangle BrakeAnalogRec;
        public Rectangle WheelsAnalogRec;
        public bool SaveOldWheelState = true;
        public bool WheelDeltaMove = false;
        public float WheelBackSpeed = 0.03f;
        Microsoft.Devices.Sensors.Accelerometer accelSensor;
        bool accStarted = true;
        public GraphicsDevice GraphicsDevice;
        public SpriteBatch SpriteBatch;
        public Texture2D Pixel;
        public Texture2D SteeringWheelTexture;
        public EngineMain Engine;
        /// <summary>
        /// Reads and writes Engine.Options, so Engine must be set before this property is used. The
        /// constructor assigns Engine before its switch.
        /// </summary>
        public int ControlMetod {
            get {
                return Engine.Options.ContolMetod;
            }
            set {
                Engine.Options.ContolMetod = value;
            }
        }
        public Car Car;
        public float LastWheelAngle;

        public CarControls(GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch, Texture2D _Pixel, Texture2D _SteeringWheelTexture, EngineMain _Engine)
        {
            GraphicsDevice = _GraphicsDevice;
            SpriteBatch = _SpriteBatch;
            Pixel = _Pixel;
            SteeringWheelTexture = _SteeringWheelTexture;
            Engine = _Engine;
            int w;
            int h;
            w = GraphicsDevice.Viewport.Width;
            h = GraphicsDevice.Viewport.Height;
            // Areas are fractions of the viewport. On an 800x480 screen, method 0 gives gas
            // (0,96,160,240), brake (0,336,160,144) and steering (480,240,320,240).
            switch (ControlMetod)
            {
                case 0:
                    GasAnalogRec = new Rectangle(0, (int)(0.2f * h), (int)(0.2f * w), (int)(0.5f * h));
                    BrakeAnalogRec = new Rectangle(0, (int)(0.7f * h), (int)(0.2f * w), (int)(0.3f * h));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
                case 1:
                    GasAnalogRec = new Rectangle((int)(w - 0.2f * w), (int)(0.2f * h), (int)(0.2f * w), (int)(0.5f * h));
                    BrakeAnalogRec = new Rectangle((int)(w - 0.2f * w), (int)(0.7f * h), (int)(0.2f * w), (int)(0.3f * h));
                    WheelsAnalogRec = new Rectangle(0, (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
                case 2:
                    GasAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.25f * h));
                    BrakeAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.75f * h), (int)(0.4f * w), (int)(0.25f * h));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
            }
            // If the sensor fails to start, accStarted becomes false and Update skips tilt
            // steering.
            accelSensor = new Microsoft.Devices.Sensors.Accelerometer();
            try
            {
                accelSensor.Start();
            }
            catch
            {
                accStarted = false;
            }
        }

        /// <summary>
        /// Runs at the start of every Update, so a changed viewport or ControlMetod takes effect on
        /// the next frame. It also covers method 3.
        /// </summary>
        private void UpdateRectanges()
        {
            int w;
            int h;
            w = GraphicsDevice.Viewport.Width;
            h = GraphicsDevice.Viewport.Height;
            switch (ControlMetod)
            {
                case 0:
                    GasAnalogRec = new Rectangle(0, (int)(0.2f * h), (int)(0.2f * w), (int)(0.5f * h));
                    BrakeAnalogRec = new Rectangle(0, (int)(0.7f * h), (int)(0.2f * w), (int)(0.3f * h));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
                case 1:
                    GasAnalogRec = new Rectangle((int)(w - 0.2f * w), (int)(0.2f * h), (int)(0.2f * w), (int)(0.5f * h));
                    BrakeAnalogRec = new Rectangle((int)(w - 0.2f * w), (int)(0.7f * h), (int)(0.2f * w), (int)(0.3f * h));
                    WheelsAnalogRec = new Rectangle(0, (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
                case 2:
                    GasAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.25f * h));
                    BrakeAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.75f * h), (int)(0.4f * w), (int)(0.25f * h));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * w), (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
                case 3:
                    GasAnalogRec = new Rectangle(0, (int)(0.5f * h), (int)(0.4f * w), (int)(0.25f * h));
                    BrakeAnalogRec = new Rectangle(0, (int)(0.75f * h), (int)(0.4f * w), (int)(0.25f * h));
                    WheelsAnalogRec = new Rectangle(0, (int)(0.5f * h), (int)(0.4f * w), (int)(0.5f * h));
                    break;
            }
        }

        /// <summary>
        /// Tilt sets a base steering value, touches in the steering area add to it, and a pressed
        /// mouse button then overwrites gas, brake and steering. Gas, brake and steering are only
        /// applied when some input in that area was seen this frame.
        /// </summary>
        public void Update(Car _Car, Microsoft.Xna.Framework.Input.Touch.TouchCollection _TouchCollection)
        {
            UpdateRectanges();
            float NewGas = 0f;
            bool GasCh = false;
            float NewBrake = 0f;
            bool BrakeCh = false;
            float NewWheel = 0f;
            bool WheelCh = false;
            if (accStarted && Engine.Options.Accelerometer)
            {
                if (accelSensor.CurrentValue.Acceleration.X > 0)
                {
                    // When X is not positive, both components are negated. This shifts Atan2 by π
                    // and keeps the result within about ±π/2, whichever landscape side is down.
                    NewWheel = -(float)Math.Atan2(accelSensor.CurrentValue.Acceleration.Y, accelSensor.CurrentValue.Acceleration.X);
                }
                else
                {
                    NewWheel = -(float)Math.Atan2(-accelSensor.CurrentValue.Acceleration.Y, -accelSensor.CurrentValue.Acceleration.X);
                }
                WheelCh = true;
            }

            foreach (Microsoft.Xna.Framework.Input.Touch.TouchLocation Touch in _TouchCollection)
            {
                int X = (int)Touch.Position.X;
                int Y = (int)Touch.Position.Y;
                if (GasAnalogRec.Contains(X, Y) && GasAnalogEnable)
                {
                    // Gas is 1 at the top edge and falls toward 0 at the bottom. With Y 96 and
                    // height 240, a touch at y 216 gives 1 + (96-216)/240 = 0.5.
                    NewGas = 1f + ((GasAnalogRec.Y - Y) * 1f / GasAnalogRec.Height);
                    GasCh = true;
                }
                if (BrakeAnalogRec.Contains(X, Y) && BrakeAnalogEnable)
                {
                    // Brake is 0 at the top edge and rises toward 1 at the bottom. With Y 336 and
                    // height 144, a touch at y 408 gives 0.5.
                    NewBrake = -((BrakeAnalogRec.Y - Y) * 1f / BrakeAnalogRec.Height);
                    BrakeCh = true;
                }
                if (WheelsAnalogRec.Contains(X, Y) && WheelsAnalogEnable)
                {
                    if (WheelDeltaMove)
                    {
                        Microsoft.Xna.Framework.Input.Touch.TouchLocation PrevLocation;
                        if (Touch.State == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Moved)
                            if (Touch.TryGetPreviousLocation(out PrevLocation))
                                NewWheel += ((PrevLocation.Position.X - Touch.Position.X)) / (WheelsAnalogRec.Width);
                    }
                    else
                    {
                        // Absolute mode gives 1 at the left edge, 0 at the centre and -1 at the
                        // right edge. With X 480 and width 320, x 560 gives (480-560)*2/320 + 1 =
                        // 0.5. Several touches in the area add together.
                        NewWheel += (WheelsAnalogRec.X - X) * 2f / WheelsAnalogRec.Width + 1f;
                    }
                    WheelCh = true;
                }
            }

            Microsoft.Xna.Framework.Input.MouseState MouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
            if (MouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
            {
                int X = MouseState.X;
                int Y = MouseState.Y;
                if (GasAnalogRec.Contains(X, Y) && GasAnalogEnable)
                {
                    NewGas = 1f + ((GasAnalogRec.Y - Y) * 1f / GasAnalogRec.Height);
                    GasCh = true;
                }
                if (BrakeAnalogRec.Contains(X, Y) && BrakeAnalogEnable)
                {
                    NewBrake = -((BrakeAnalogRec.Y - Y) * 1f / BrakeAnalogRec.Height);
                    BrakeCh = true;
                }
                if (WheelsAnalogRec.Contains(X, Y) && WheelsAnalogEnable)
                {
                    NewWheel = (WheelsAnalogRec.X - X) * 2f / WheelsAnalogRec.Width + 1f;
                    WheelCh = true;
                }
            }

            // All three values are scaled by 1.2, so a full gas press gives 1.2.
            NewGas *= 1.2f;
            NewBrake *= 1.2f;
            NewWheel *= 1.2f;

            if (_Car != null)
            {
                if (GasCh)
                {
                    _Car.Physics.Gas = NewGas;
                }
                if (BrakeCh)
                {
                    _Car.Physics.Brake = NewBrake;
                }

                // Sign-preserving power curve. With WheelOrder 2, 0.5 becomes 0.25 and -0.5
                // becomes -0.25.
                NewWheel = (float)(Math.Sign(NewWheel) * Math.Pow(Math.Abs(NewWheel), Engine.Options.WheelOrder));

                // In relative mode, or with no steering input (NewWheel is then 0), the result
                // builds on the previous angle instead of replacing it.
                if (WheelDeltaMove || !WheelCh)
                {
                    NewWheel += LastWheelAngle;
                }

                _Car.Physics.WheelsAngle = NewWheel;
            }

            // The car is kept so that Draw can rotate the steering-wheel sprite.
            this.Car = _Car;
            if (_Car != null)
            {
                LastWheelAngle = _Car.Physics.WheelsAngle;
            }
            // With no steering input this frame, the kept angle moves toward 0 by WheelBackSpeed
            // and becomes exactly 0 once within one step. At speed 0.03, 0.1 goes 0.07, 0.04,
            // 0.01, 0. Because this runs after the angle is applied, the car sees the eased value
            // on the next frame.
            if (!WheelCh)
            {
                if (Math.Abs(LastWheelAngle) > WheelBackSpeed)
                {
                    float DeltaSpeed = Math.Sign(LastWheelAngle) * WheelBackSpeed;
                    LastWheelAngle -= DeltaSpeed;
                }
                else
                {
                    LastWheelAngle = 0;
                }
            }
        }

        /// <summary>
        /// Draws each enabled area as a faint rectangle (alpha 20) stretched from a single pixel.
        /// It then draws the steering-wheel sprite, centred on the bottom middle of its area and
        /// turned by the negated wheel angle.
        /// </summary>
        public void Draw()
        {
            if (!Engine.Options.DrawCarControls)
            {
                return;
            }
            Color Cl = new Color(0, 0, 0, 20);
            Rectangle PixelRec;
            PixelRec = new Rectangle(0, 0, 1, 1);
            SpriteBatch.Begin();
            if (GasAnalogEnable)
                SpriteBatch.Draw(Pixel, GasAnalogRec, PixelRec, Cl);
            if (BrakeAnalogEnable)
                SpriteBatch.Draw(Pixel, BrakeAnalogRec, PixelRec, Cl);
            if (WheelsAnalogEnable)
            {
                SpriteBatch.Draw(Pixel, WheelsAnalogRec, PixelRec, Cl);
                float Angle = 0f;
                if (Car != null)
                {
                    Angle = (-Car.Physics.WheelsAngle);
                }
                SpriteBatch.Draw(SteeringWheelTexture, new Vector2(WheelsAnalogRec.Center.X, WheelsAnalogRec.Bottom), new Rectangle(0, 0, SteeringWheelTexture.Width, SteeringWheelTexture.Height), Color.White, Angle, new Vector2(SteeringWheelTexture.Width, SteeringWheelTexture.Height) * 0.5f, new Vector2(1, 1), SpriteEffects.None, 0);
            }
            SpriteBatch.End();
        }
    }

    public class CarControlsCasual
    {
        /// <summary>
        /// Reads _Wheel as an angle relative to the direction of travel and returns it as an angle
        /// relative to the car heading. A tenth of the heading is added to the velocity so that a
        /// stopped car still has a direction. When the needed turn has the same sign as
        /// AngleVelocity.Z, traction control is disabled and gas is multiplied by 1 + 3|angle|, so
        /// an angle of 0.2 gives ×1.6.
        /// </summary>
        public static void CalcWheelAngle(Car _Car, ref float _Wheel, ref float _Gas)
        {
            float Angle = -_Wheel;

            Vector3 Direction = (_Car.Physics.Velocity) + (_Car.Physics.CarDirection * 0.1f);

            Angle += (float)Math.Atan2(Direction.Y, Direction.X);

            Vector2 YDx = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle));
            Vector2 CeDir = new Vector2(_Car.Physics.CarDirection.X, _Car.Physics.CarDirection.Y);
            YDx.Normalize();
            CeDir.Normalize();

            Angle = (float)Math.Acos(Vector2.Dot(YDx, CeDir)) * Math.Sign(-YDx.X * CeDir.Y + YDx.Y * CeDir.X);

            _Car.Physics.TractionControl_Disable = false;
            if(float.IsNaN(Angle)){
                Angle = 0;
            }
            if (Math.Sign(Angle) == Math.Sign(_Car.Physics.AngleVelocity.Z))
            {
                _Car.Physics.TractionControl_Disable = true;
                _Gas = _Gas * (1f + Math.Abs(Angle) * 3f);
            }
            _Wheel = -Angle;
        }
    }

    /// <summary>
    /// Holds the same seven physics values as CarPhysics and converts them to and from bytes
    /// through StructManager.
    /// </summary>
    public struct CarPhysicsData
    {
        public float M;
        public Vector3 I;
        public float H;
        public float G;
        public float AirResistance;
        public float AirDownForce;
        public float EnginePower;

        public CarPhysicsData(CarPhysics _Car)
        {
            M = _Car.M;
            I = _Car.I;
            H = _Car.H;
            G = _Car.G;
            AirResistance = _Car.AirResistance;
            AirDownForce = _Car.AirDownForce;
            EnginePower = _Car.EnginePower;
        }

        public void ApplyToCar(CarPhysics _Car)
        {
            _Car.M = M;
            _Car.I = I;
            _Car.H = H;
            _Car.G = G;
            _Car.AirResistance = AirResistance;
            _Car.AirDownForce = AirDownForce;
            _Car.EnginePower = EnginePower;
        }

        public byte[] Save()
        {
            return StructManager.StructToArray(this);
        }
        public static CarPhysicsData Load(byte[] _Data)
        {
            return (CarPhysicsData)StructManager.ArrayToStruct(_Data, typeof(CarPhysicsData));
        }
    }
}
