using System;
using System.Collections.Generic;

namespace ScreencastRecorder
{
	/// <summary>
	/// Summary description for RateTimer.
	/// </summary>
	class RateData
	{
		#region constructors.

		public RateData(int dataSize)
		{
			this.dataSize = dataSize;
		}

		#endregion

		#region public properties and methods
		/// <summary>
		/// Bytes per second transfer rate.
		/// </summary>
		public double TransferRate
		{
			get
			{
				TimeSpan ts = end - start;
				// A zero time span between start and end gives infinity or NaN.
				return dataSize * 1000.0 / ts.TotalMilliseconds;
			}
		}

		public void StartTiming()
		{
			start = DateTime.Now;
		}

		public void EndTiming()
		{
			end = DateTime.Now;
		}

		#endregion
		
		#region fields
		DateTime start;
		DateTime end;

		int dataSize;
		#endregion
	}

	/// <summary>
	/// keeps track of RateData objects in a queue.
	/// </summary>
	class RateKeeper
	{
		#region public methods and properties

		/// <summary>
		/// Start of a timed segment.
		/// </summary>
		/// <param name="dataSize">data to be transfered.</param>
		public void Start(int dataSize)
		{
			// Only one segment is timed at a time; a new Start throws away a segment that has not
			// ended.
			up = new RateData(dataSize);
			up.StartTiming();
		}

		/// <summary>
		/// End of a timed segment, updates data.
		/// </summary>
		public void End()
		{
			// End must follow Start, otherwise up is null.
			up.EndTiming();
			AddData(up);
		}

		#endregion

		#region private methods and properties.

		private RateData up;
		private void AddData(RateData ud)
		{
			times.Enqueue(ud);

			// Only the five most recent samples are kept.
			if (times.Count > 5)
			{
				times.Dequeue();
			}
		}

		// returns the slowest rate of the last n connections.
		public double SlowestRate
		{
			get
			{
				// scan queue for the lowest transfer rate.
				double retVal = double.MaxValue;
				foreach(RateData rd in times)
				{
					if (rd.TransferRate < retVal)
					{
						retVal = rd.TransferRate;
					}
				}
				return retVal;
			}
		}
		Queue<RateData> times = new Queue<RateData>();
		#endregion
	}
}
