/*
 * Defines the payload returned after an order is updated. It is a wrapper with a message, a
 * success flag and a timestamp around inner data holding the order's id and an update time. The
 * public constructors reject null data and a null, empty or whitespace message or id. Json.NET
 * uses the attributed parameterless constructors and then assigns each property through the same
 * guarded setters.
 */
using System;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response model for order update
    /// </summary>
    public sealed class OrderUpdateResponse
    {
        /// <summary>
        /// Never null: both constructors and the Data setter keep it so.
        /// </summary>
        private OrderUpdateData _data;
        private string _message;

        public OrderUpdateResponse(OrderUpdateData data, string message)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentException("Message cannot be empty or whitespace.", nameof(message));
            _message = message;
        }

        /// <summary>
        /// Json.NET entry point. The placeholder "Order updated" message and empty data are
        /// overwritten through the setters. Because both properties are Required.Always, a missing
        /// or null "data" or "message" fails the read rather than leaving these defaults in place.
        /// </summary>
        [JsonConstructor]
        private OrderUpdateResponse()
        {
            _data = new OrderUpdateData();
            _message = "Order updated";
        }

        /// <summary>
        /// Order update data
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public OrderUpdateData Data
        {
            get => _data;
            set => _data = value ?? throw new ArgumentNullException(nameof(Data));
        }

        /// <summary>
        /// Operation success status
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Response message
        /// </summary>
        [JsonProperty("message", Required = Required.Always)]
        public string Message
        {
            get => _message;
            set 
            { 
                // Null gets ArgumentNullException and blank text gets ArgumentException, matching
                // the constructor, so the message always has a non-whitespace character.
                if (value == null)
                    throw new ArgumentNullException(nameof(Message));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Message cannot be empty or whitespace.", nameof(Message));
                _message = value; 
            }
        }

        /// <summary>
        /// Response timestamp
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
    }

    /// <summary>
    /// Order update data
    /// </summary>
    public sealed class OrderUpdateData
    {
        private string _id;

        public OrderUpdateData(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Order ID cannot be empty or whitespace.", nameof(id));
            _id = id;
        }

        /// <summary>
        /// Sets Id to an empty string so it is never null. The real id arrives through the Id
        /// setter, and a payload without "id" fails because the property is Required.Always.
        /// </summary>
        [JsonConstructor]
        public OrderUpdateData()
        {
            _id = string.Empty;
        }

        /// <summary>
        /// Updated order ID
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string Id
        {
            get => _id;
            set 
            { 
                if (value == null)
                    throw new ArgumentNullException(nameof(Id));
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Order ID cannot be empty or whitespace.", nameof(Id));
                _id = value; 
            }
        }

        /// <summary>
        /// Update timestamp
        /// </summary>
        [JsonProperty("updated")]
        public object Updated { get; set; }
    }
}
