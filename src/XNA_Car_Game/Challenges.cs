using System.Collections.Generic;

namespace XNA_Car_Game
{
    public class Challenge
    {
        public int Map, Car, Laps;
        public float TargetTime;
        public bool Forward;

        public Challenge(int _Map, int _Car, int _Laps, float _TargetTime, bool _Forward)
        {
            Map = _Map;
            Car = _Car;
            Laps = _Laps;
            TargetTime = _TargetTime;
            Forward = _Forward;
        }
    }

    /// <summary>
    /// The challenges in the order they open. The lite version plays the first four.
    /// </summary>
    public class Challenges
    {
        public List<Challenge> LChallenges = new List<Challenge>
        {
            new Challenge(0, 0, 1, 16, true),
            new Challenge(0, 1, 1, 16, false),
            new Challenge(1, 0, 1, 38, true),
            new Challenge(1, 1, 2, 80, false)
        };
    }
}
