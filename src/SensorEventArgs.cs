/*
 * Event data naming the Sensor whose detection state changed in a status poll.
 */
namespace PRL0HA216V2
{
	using System;

	public class SensorEventArgs : EventArgs
	{
		public Sensor Sensor { get; set; }

		public SensorEventArgs(Sensor Sensor)
		{
			this.Sensor = Sensor;
		}
	}
}
