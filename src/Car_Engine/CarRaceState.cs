/*
 * Tracks one car's race progress and records its inputs and pose for replay. Update advances
 * RaceTime and extends the last CarUpdateState while inputs stay the same, otherwise appending a
 * new one. It then tests the old-to-new position segment against the current target checkpoint,
 * moving the index forward or backward and raising CheckpointEvent and LapEvent. SaveRace and Load
 * convert the recorded list to and from a flat byte array of fixed-size records.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;
using System.Linq;

namespace Car_Engine
{
    public class CarRaceState
    {
        /// <summary>
        /// Lap rises whenever checkpoint 0 is crossed, in either direction, so the first pass of
        /// the start counts as lap 1.
        /// </summary>
        public int Lap;
        public bool NoLaps;
        public bool TrackForward = true;
        /// <summary>
        /// Index of the next checkpoint to cross; only that one is tested, which enforces order.
        /// </summary>
        public int Checkpoint;
        public float RaceTime;
        public List<float> CheckpointsTimes = new List<float>();

        public LinkedList<CarUpdateState> CarStates = new LinkedList<CarUpdateState>();

        public delegate void RaceEvent();
        public event RaceEvent CheckpointEvent, LapEvent;

        public LinkedListNode<CarUpdateState> ReplayState;
        public override string ToString()
        {
            return "Lap: " + Lap + " Checkpoint: " + Checkpoint + " Time: " + RaceTime;
        }

        public void Update(Car _Car, Vector3 _CarOldPos, Vector3 _CarNewPos, Track _Track, float _Dt)
        {
            RaceTime += _Dt;
            if (CarStates.Count == 0)
                CarStates.AddLast(new CarUpdateState(_Car.Physics));
            else
                if (!CarStates.Last.Value.TryUpdate(_Car.Physics))
                    CarStates.AddLast(new CarUpdateState(_Car.Physics));
                else
                    CarStates.Last.Value = new CarUpdateState(_Car.Physics, CarStates.Last.Value.N);
            if (_Track.Checkpoints.Count != 0 && _Track.Checkpoints[Checkpoint].Collision(new Vector2(_CarOldPos.X, _CarOldPos.Y), new Vector2(_CarNewPos.X, _CarNewPos.Y)))
            {
                if (TrackForward) Checkpoint++;
                else Checkpoint--;
                // Times are cumulative RaceTime at each crossing, not split times.
                CheckpointsTimes.Add(RaceTime);
                if (TrackForward && !NoLaps)
                {
                    // With 4 checkpoints, crossing index 3 gives 4 and wraps to 0; crossing index
                    // 0 then gives 1 and counts a lap.
                    if (Checkpoint == _Track.Checkpoints.Count) Checkpoint = 0;
                    if (CheckpointEvent != null) CheckpointEvent();
                    if (Checkpoint == 1)
                    {
                        Lap++;
                        if (LapEvent != null)
                            LapEvent();
                    }
                }
                if (!TrackForward && !NoLaps)
                {
                    // Reverse mirror: crossing 0 gives -1, which wraps to the last index, and that
                    // also counts a lap.
                    if (Checkpoint == -1) Checkpoint = _Track.Checkpoints.Count - 1;
                    if (CheckpointEvent != null) CheckpointEvent();
                    if (Checkpoint == _Track.Checkpoints.Count - 1)
                    {
                        Lap++;
                        if (LapEvent != null)
                            LapEvent();
                    }
                }
                // Point-to-point mode keeps no wrap during the run; after the final checkpoint it
                // wraps as a lap would (to 0, or to the last one in reverse) and raises both
                // events together.
                if (NoLaps)
                {
                    if (Checkpoint == _Track.Checkpoints.Count || Checkpoint == -1)
                    {
                        Checkpoint = TrackForward ? 0 : _Track.Checkpoints.Count - 1;
                        Lap++;
                        if (CheckpointEvent != null) CheckpointEvent();
                        if (LapEvent != null)
                            LapEvent();
                    }
                }
            }
        }

        public byte[] SaveRace()
        {
            CarUpdateState[] cua = CarStates.ToArray();
            // Every record takes its marshaled size, so N records give N times that many bytes,
            // laid out back to back.
            int objsize = Marshal.SizeOf(cua[0]);
            int Size = objsize * cua.Length;
            byte[] Data = new byte[Size];
            byte[] arr = new byte[objsize];
            IntPtr ptr = Marshal.AllocHGlobal(objsize);
            for (int i = 0; i < cua.Length; i++)
            {
                // The buffer is reused for every element; it starts as fresh memory, so nothing in
                // it is freed first.
                Marshal.StructureToPtr(cua[i], ptr, false);
                Marshal.Copy(ptr, arr, 0, objsize);
                Buffer.BlockCopy(arr, 0, Data, i * objsize, objsize);
            }
            Marshal.FreeHGlobal(ptr);
            return Data;
        }

        public void Load(byte[] _Data)
        {
            // Replaces any recorded states and reads one record from each slice of the marshaled
            // size, starting at offset 0.
            CarStates = new LinkedList<CarUpdateState>();
            int Size = Marshal.SizeOf(new CarUpdateState());
            for (int i = 0; i < _Data.Length; i += Size)
            {
                CarStates.AddLast((CarUpdateState)StructManager.ArrayToStruct(_Data, i, Size, typeof(CarUpdateState)));
            }
        }
    }
}
