/*
 * Container for one device's identity and latest readings: power, counter readings with their
 * units, tariff counters, switch state, electrical values and a timestamp. Most readings are
 * nullable, so a missing value stays null rather than becoming zero.
 */
using System;

namespace belbeNex.Containers
{
    public class ApiDevice
    {


        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public long Serial
        {
            get;
            set;
        }

        /// <summary>
        /// Its unit text is held separately in ActviePowerUnit, as CounterReading's is in
        /// CounterReadingUnit.
        /// </summary>
        public double? ActivePower
        {
            get;
            set;
        }

        public string ActviePowerUnit
        {
            get;
            set;
        }

        public double? CounterReading
        {
            get;
            set;
        }

        public string CounterReadingUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Separate counter readings for tariffs T1 and T2, each null when not set.
        /// </summary>
        public double? CounterReadingT1 { get; set; }
        public double? CounterReadingT2 { get; set; }

        public bool? SwitchOn { get; set; }

        public double? Voltage
        {
            get;
            set;
        }
        public double? Current
        {
            get;
            set;
        }
        public double? PowerFactor
        {
            get;
            set;
        }
        public double? Temperature
        {
            get;
            set;
        }
        /// <summary>
        /// Time the reading values belong to, null when not set.
        /// </summary>
        public DateTime? ValueDate
        {
            get;
            set;

        }

        /// <summary>
        /// Not nullable, so an unset tariff reads as 0.
        /// </summary>
        public int ActiveTariff { get; set; }
    }
}
