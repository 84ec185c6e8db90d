/*
 * One consumption value over a time span from StartTime to EndTime.
 */
using System;

namespace belbeNex.Containers
{
    public class ChartConsumption
    {
        public ChartConsumption()
        {
        }
        public DateTime StartTime
        {
            get;
            set;
        }
        public DateTime EndTime
        {
            get;
            set;
        }
        /// <summary>
        /// Plain double, so an unset value reads as 0.
        /// </summary>
        public double Value
        {
            get;
            set;
        }
    }
}
