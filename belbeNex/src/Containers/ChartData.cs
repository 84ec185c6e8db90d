/*
 * Chart payload: a power unit, column descriptions and time-stamped values.
 */
using System;
using System.Collections.Generic;

namespace belbeNex.Containers
{
    public class ChartData
    {
        public ChartData()
        {
            // Both lists start empty, so a new instance has no null collections, though the public
            // setters can still replace them with null.
            Columns = new List<ChartColumn>();
            Values = new List<ChartValue>();
        }
        public String PowerUnit
        {
            get;
            set;
        }
        public List<ChartColumn> Columns
        {
            get;
            set;
        }
        public List<ChartValue> Values
        {
            get;
            set;
        }
    }
}
