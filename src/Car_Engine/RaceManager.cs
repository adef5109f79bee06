namespace Car_Engine
{
	/// <summary>
	/// Отслеживает состояние гонки с заданным числом кругов, таймер старта и текущий круг
	/// </summary>
	public class RaceManager
	{
		public EngineMain Engine;
		
		public Car Car;
		public Track Track;
		
		public int Laps;
		
		public delegate void RaceEvent();
		
		public event RaceEvent RaceStart, RaceEnd;
		
		public bool TrackForward = true;
		public bool InRace = false;
		
		/// <summary>
		/// The countdown starts at -5 seconds. Physics stays off until it goes above zero.
		/// </summary>
		public float StartTime = -5;
		public int State;
		
		/// <summary>
		/// Создать менеджер гонок на заданное число кругов.
		/// </summary>
		/// <param name="_Car">Машина к которой примениться менеджер гонок.</param>
		/// <param name="_Laps">Число кругов.</param>
		/// <param name="_TrackForward">Прямое направление трассы.</param>
		public RaceManager(Car _Car, int _Laps, bool _TrackForward, EngineMain _Engine)
		{
			Engine = _Engine;
			
			Car = _Car;
			Track = _Engine.Track;
			Laps = _Laps;
			TrackForward = _TrackForward;
			
			// Physics stays frozen during the countdown so the car cannot move before the start.
			Engine.UpdatePhysics = false;
			Engine.UpdateParticals = true;
			Engine.UpdateRaceManager = true;
			Engine.UpdateCamera = true;
			Engine.UpdateFromReplay = false;
			Engine.CameraMod = 0;
			Engine.ProjCarSelectMod = false;
			Engine.DrawCarControls = true;
			Engine.DrawCarSpeedTime = true;
			Engine.DrawMiniMap = true;
			Engine.CameraTrackLook = false;
			
			// A fresh race state for each race, with NoLaps set when the lap count is zero.
			Car.State = new CarRaceState();
			Car.State.LapEvent += NewLap;
			
			Car.State.TrackForward = TrackForward;
			if (_Laps == 0)
				Car.State.NoLaps = true;
			
			Track.SetCarToStart(Car.Physics, TrackForward);
			Car.Physics.egas = 0;
		}
		
		/// <summary>
		/// Проверяет конец гонки.
		/// </summary>
		public void Update(float _Dt)
		{
			// State 0 is the countdown, 1 is racing and 2 is finished. The timer stops only after
			// the finish.
			if (State != 2)
				StartTime += _Dt;
			if (State == 0 && StartTime > 0) {
				State = 1;//уже можно
				// The car is placed back at the start right as physics turns on, so it begins from
				// the grid.
				Track.SetCarToStart(Car.Physics, TrackForward);
				Engine.UpdatePhysics = true;
				if (RaceStart != null)
					RaceStart();
			}
		}
		
		public void NewLap()
		{
			// Fires only when the lap number goes past Laps, that is once the last lap is
			// complete.
			if (Car.State.Lap > Laps) {
				InRace = false;
				State = 2;
				//конец гонки
				Engine.UpdateFromReplay = true;
				Engine.CameraMod = 2;
				if (RaceEnd != null)
					RaceEnd();
			}
		}
	}
}
