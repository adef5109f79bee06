// Device stand-in for the Windows Phone sensor API (Microsoft.Devices.Sensors): no sensor here,
// so the reading is one that a caller sets. It starts as a phone held upright in landscape,
// where tilt steering reads 0.
using Microsoft.Xna.Framework;

namespace Microsoft.Devices.Sensors
{
	public struct AccelerometerReading
	{
		public Vector3 Acceleration;
	}

	public class Accelerometer
	{
		public static AccelerometerReading Reading = new AccelerometerReading { Acceleration = new Vector3(-1, 0, 0) };

		public AccelerometerReading CurrentValue
		{
			get { return Reading; }
		}

		public void Start()
		{
		}
	}
}
