/*
 * An event record holding a type, a message, an integer identifier and a timestamp set from local
 * time at construction.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace evvotro.Models
{
    public class CustomEvent
    {
        public int CustomEventId { get; set; }

        public int identifier { get; set; }

        public string Type { get; set; }

        public string Message { get; set; }

        [ScaffoldColumn(false)]
        public DateTime Time { get; set; }

        public CustomEvent()
        {
            this.Time = DateTime.Now;
        }

        /// <summary>
        /// Both constructors set Time; this one also fills every other field except the key
        /// CustomEventId.
        /// </summary>
        public CustomEvent(string type, string message, int id)
        {
            this.Type = type;
            this.Message = message;
            this.identifier = id;
            this.Time = DateTime.Now;
        }
    }
}
