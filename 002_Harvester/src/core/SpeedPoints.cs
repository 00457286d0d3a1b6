#pragma warning disable 1587

using System;
using OxyPlot;
using Caliburn.Micro;

namespace Harvester.core
{
	/// <summary>
	/// lista dei punti per disegnare il grafico della velocità
	/// </summary>
	public class SpeedPoints : BindableCollection<DataPoint> {
        private double _oldY;
        private double _period;
        private DateTime _oldTime;
        private DateTime _firstTime;

        /// <summary>
        /// aggiunge un punto alla lista generale
        /// </summary>
        /// <param name="y">punto corrente</param>
		internal void AddPoint(double y)
		{
            DateTime newTime = DateTime.UtcNow;
            double elapsedMs =  newTime.Subtract(_oldTime).TotalMilliseconds;
            // A point is added only when y moves by more than 1% of itself or more than the period
            // in ms has passed, e.g. y 1000 after 995 within the period adds nothing.
            if ((Math.Abs(y - _oldY) > y/100) || (elapsedMs >_period)) {
				_oldTime=newTime;
				// X is seconds since Init, Y the change per period: 500 units over 250 ms with
				// period 1000 gives 2000. At most 100 points are kept.
				Add(new DataPoint(newTime.Subtract(_firstTime).TotalSeconds, _period * (y - _oldY) / elapsedMs ));
                _oldY = y;
                while (Count > 100) RemoveAt(0);
            }
		}
		/// <summary>
		/// Must run before AddPoint to set the period in ms and the time origin.
		/// </summary>
		internal void Init(double period)
		{
            _oldY = 0;
            _period=period;
            _oldTime=DateTime.UtcNow;
            _firstTime= _oldTime;
			Clear();
		}
	}

}
