/*
 * One chart point in time carrying a list of consumptions for that time.
 */
using System;
using System.Collections.Generic;

namespace belbeNex.Containers
{
    public class ChartValue
    {
        public ChartValue()
        {
            // Starts as an empty list, so callers can add consumptions without a null check.
            Consumptions = new List<ChartConsumption>();
        }
        public DateTime Time
        {
            get;
            set;
        }
        public List<ChartConsumption> Consumptions
        {
            get;
            set;
        }
    }
}
