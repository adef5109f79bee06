/*
 * Holds graphics, control and on-screen display settings with their defaults, and stores them in a
 * file in the personal folder whose name includes OptionsVersion. Save copies each public field
 * into the private OptionsData struct, and StructManager turns it into bytes. Load turns the bytes
 * back into the struct and copies each field out. If there is no file under the current version's
 * name, Load returns false and the defaults remain. A field added to the class must be added to
 * OptionsData and copied in both methods, or it will not persist.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
	public class Options
	{
		/// <summary>
		/// The whole file is this one struct, so its field layout is the file format. Adding,
		/// removing or reordering fields changes the bytes, and a file in the old layout is still
		/// opened under the same name unless OptionsVersion changes too.
		/// </summary>
		struct OptionsData
		{
			public int TrackQualityLavel;
			public bool DrawWheelsTrace;
			public bool MapObjects;
			public bool Particals;
			public bool Reflections;
			public bool MapTexturing;
			public bool TractionControl;
			public bool Accelerometer;
			public float WheelOrder;
			public bool DrawMiniMap;
			public bool DrawCarInfo;
			public bool DrawCarControls;
			public bool DrawMenuButtons;
			public int ContolMetod;
		}
		
		/// <summary>
		/// Becomes part of the file name, e.g. "options1.6.rgo".
		/// </summary>
		private string OptionsVersion = "1.6";
		
		public int TrackQualityLavel = 2;
		public bool DrawWheelsTrace = true;
		public bool MapObjects = true;
		public bool Particals = true;
		public bool Reflections = true;
		public bool MapTexturing = true;
		public bool TractionControl = false;
		public bool Accelerometer = false;
		public float WheelOrder = 1.5f;
		public int ContolMetod = 2;
		public bool DrawMiniMap = true;
		public bool DrawCarInfo = true;
		public bool DrawCarControls = true;
		public bool DrawMenuButtons = true;
		
		/// <summary>
		/// Загрузить сохранение.
		/// </summary>
		public bool Load()
		{
			string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			string f = Path.Combine(p, "options" + OptionsVersion + ".rgo");
			if (File.Exists(f)) {
				// The whole file content is turned back into the struct in one step.
				OptionsData d = (OptionsData)StructManager.ArrayToStruct(File.ReadAllBytes(f), typeof(OptionsData));
				TrackQualityLavel = d.TrackQualityLavel;
				DrawWheelsTrace = d.DrawWheelsTrace;
				MapObjects = d.MapObjects;
				Particals = d.Particals;
				Reflections = d.Reflections;
				MapTexturing = d.MapTexturing;
				TractionControl = d.TractionControl;
				Accelerometer = d.Accelerometer;
				WheelOrder = d.WheelOrder;
				ContolMetod = d.ContolMetod;
				DrawMiniMap = d.DrawMiniMap;
				DrawCarInfo = d.DrawCarInfo;
				DrawCarControls = d.DrawCarControls;
				DrawMenuButtons = d.DrawMenuButtons;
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
			string f = Path.Combine(p, "options" + OptionsVersion + ".rgo");
			OptionsData d = new OptionsData();
			d.TrackQualityLavel = TrackQualityLavel;
			d.DrawWheelsTrace = DrawWheelsTrace;
			d.MapObjects = MapObjects;
			d.Particals = Particals;
			d.Reflections = Reflections;
			d.MapTexturing = MapTexturing;
			d.TractionControl = TractionControl;
			d.Accelerometer = Accelerometer;
			d.WheelOrder = WheelOrder;
			d.ContolMetod = ContolMetod;
			d.DrawMiniMap = DrawMiniMap;
			d.DrawCarInfo = DrawCarInfo;
			d.DrawCarControls = DrawCarControls;
			d.DrawMenuButtons = DrawMenuButtons;
			// Overwrites the previous file of the same version.
			File.WriteAllBytes(f, StructManager.StructToArray(d));
		}
	}
}
