/*
 * Keeps the player's progress (money, opened maps and cars, a challenge counter and the best lap
 * per map) and stores it in one file in the user's personal folder. NewLapTime keeps one best-time
 * record per map and adds the prize from TrackState.Prize to Money when a lap beats that record.
 * Save turns each value into a byte array, and ArrayFromListArray joins them as length-prefixed
 * blocks. Load splits the file back with ListArrayFromArray and reads the blocks in the same
 * order. MapTime records go to and from bytes through StructManager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;

namespace Car_Engine
{
	public class GameState
	{
		public struct MapTime
		{
			public byte Map;
			public float Time;
			public byte Place;
			public MapTime(byte _Map, float _Time, byte _Place)
			{
				Map = _Map;
				Time = _Time;
				Place = _Place;
			}
		}
		
		public int ChallengeOpen;
		public int Money = 1000;
		public List<byte> MapOpen = new List<byte>();
		public List<MapTime> MapTimes = new List<MapTime>();
		public List<byte> CarOpen = new List<byte>();
		
		/// <summary>
		/// A new state starts with map 0 and car 0 opened and Money at 1000.
		/// </summary>
		public GameState()
		{
			MapOpen.Add(0);
			CarOpen.Add(0);
		}
		
		/// <summary>
		/// Написать новое время.
		/// </summary>
		/// <param name="_MapTime">Новое время.</param>
		public void NewLapTime(MapTime _MapTime, TrackState _State)
		{
			int i = -1;
			for (int k = 0; k < MapTimes.Count; k ++) {
				if (MapTimes[k].Map == _MapTime.Map) {
					i = k;
					break;
				}
			}
			// A map without a record gets a placeholder with Time 0. Since 0 means "no time yet",
			// the first lap on a map always becomes the record.
			if (i < 0) {
				i = MapTimes.Count;
				MapTimes.Add(new MapTime(_MapTime.Map, 0, 0));
			}
			
			// Prize gets the new time and the old best, which is 0 on a first lap. For example, if
			// the best is 62.5 and the new lap is 60.1, the prize is paid and the record is
			// replaced; a lap of 63 changes nothing.
			if (_MapTime.Time < MapTimes[i].Time || MapTimes[i].Time == 0) {
				Money += _State.Prize(_MapTime.Time, MapTimes[i].Time);
				MapTimes[i] = _MapTime;
			}
		}
		
		/// <summary>
		/// Загрузить сохранение.
		/// </summary>
		public bool Load()
		{
			// The block order here must match Save exactly: money, maps, time count, one block per
			// time, cars, challenge. The saved lists take the place of the constructor's
			// defaults.
			string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			string f = Path.Combine(p, "game.rgg");
			if (File.Exists(f)) {
				List<byte[]> l = ListArrayFromArray(File.ReadAllBytes(f));
				Money = BitConverter.ToInt32(l[0], 0);
				MapOpen = new List<byte>(l[1]);
				int c = BitConverter.ToInt32(l[2], 0);
				for (int i = 0; i < c; i ++)
					MapTimes.Add((MapTime)StructManager.ArrayToStruct(l[3 + i], typeof(MapTime)));
				CarOpen = new List<byte>(l[3 + c]);
				ChallengeOpen = BitConverter.ToInt32(l[4 + c], 0);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Записать сохранение.
		/// </summary>
		public void Save()
		{
			string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			string f = Path.Combine(p, "game.rgg");
			List<byte[]> l = new List<byte[]>();
			l.Add(BitConverter.GetBytes(Money));
			l.Add(MapOpen.ToArray());
			l.Add(BitConverter.GetBytes(MapTimes.Count));
			for (int i = 0; i < MapTimes.Count; i ++)
				l.Add(StructManager.StructToArray(MapTimes[i]));
			l.Add(CarOpen.ToArray());
			l.Add(BitConverter.GetBytes(ChallengeOpen));
			File.WriteAllBytes(f, ArrayFromListArray(l));
		}
		
		/// <summary>
		/// Each block is written as a 4-byte length from BitConverter, in machine byte order,
		/// followed by its bytes. Blocks of 4 and 2 bytes give 4+4+4+2 = 14 bytes. An empty list
		/// gives null.
		/// </summary>
		static byte[] ArrayFromListArray(List<byte[]> _List)
		{
			int c = 0;
			for (int i = 0; i < _List.Count; i ++) {
				c += 4;
				c += _List[i].Length;
			}
			if (c == 0) return null;
			byte[] b = new byte[c];
			int s = 0;
			for (int i = 0; i < _List.Count; i ++) {
				IntToByteArray(b, _List[i].Length, s);
				s += 4;
				Buffer.BlockCopy(_List[i], 0, b, s, _List[i].Length);
				s += _List[i].Length;
			}
			return b;
		}
		
		/// <summary>
		/// Reverses ArrayFromListArray: it reads a length, copies that many bytes, and repeats
		/// until the index reaches the end of the data.
		/// </summary>
		static List<byte[]> ListArrayFromArray(byte[] _Data)
		{
			List<byte[]> l = new List<byte[]>();
			int i = 0;
			while (i < _Data.Length) {
				int c = BitConverter.ToInt32(_Data, i);
				i += 4;
				l.Add(GetArrayFromArray(_Data, i, c));
				i += c;
			}
			return l;
		}
		
		static byte[] GetArrayFromArray(byte[] _B, int _Start, int _Count)
		{
			byte[] b = new byte[_Count];
			for (int i = 0; i < _Count; i ++)
				b[i] = _B[_Start + i];
			return b;
		}
		
		/// <summary>
		/// Writes the four bytes of _I into _B starting at _Start.
		/// </summary>
		static void IntToByteArray(byte[] _B, int _I, int _Start)
		{
			byte[] b = BitConverter.GetBytes(_I);
			for (int j = 0; j < 4; j ++)
				_B[_Start + j] = b[j];
		}
	}
}
