/*
 * Immutable-by-convention notification record pairing a meter ID with a message and its creation
 * time.
 */
using System;

namespace belbeNex.Containers
{
	public class PushNotification
	{
        public Guid MeterID { get; set; }
        public String Message { get; set; }
        public DateTime CreationDate { get; set; }

		/// <summary>
		/// Sets all three properties at once; there is no parameterless constructor.
		/// </summary>
		public PushNotification(Guid meterID, String message, DateTime creationDate)
		{ 
            this.MeterID = meterID;
            this.Message = message;
            this.CreationDate = creationDate; 
		}
	}
}
