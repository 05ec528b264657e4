/*
 * Defines the payload returned after an order is created. It is a wrapper carrying a message, a
 * success flag and a timestamp around an inner data object with the new order's id and number.
 * Code that builds it by hand uses the public constructors, which reject a null data object and a
 * null, empty or whitespace message or id. Json.NET instead uses the attributed parameterless
 * constructors and then assigns each property through the same guarded setters.
 */
using System;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response model for order creation
    /// </summary>
    public sealed class OrderCreateResponse
    {
        /// <summary>
        /// Never null: the constructors and the Data setter all refuse null, so callers can read
        /// Data.Id without a null check.
        /// </summary>
        private OrderCreateData _data;
        private string _message;

        public OrderCreateResponse(OrderCreateData data, string message)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (string.IsNullOrWhiteSpace(message))
                throw new ArgumentException("Message cannot be empty or whitespace.", nameof(message));
            _message = message;
        }

        /// <summary>
        /// Chosen by Json.NET when reading JSON. The placeholder data and message set here are
        /// replaced through the setters. Because both properties are Required.Always, a payload
        /// that omits "data" or "message", or sends them as null, fails to deserialize instead of
        /// keeping these defaults.
        /// </summary>
        [JsonConstructor]
        private OrderCreateResponse()
        {
            _data = new OrderCreateData();
            _message = "Order created";
        }

        /// <summary>
        /// Order creation data
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public OrderCreateData Data
        {
            get => _data;
            // Throws ArgumentNullException naming Data, so the non-null rule still holds after
            // construction.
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
                // Same checks as the constructor: null gets ArgumentNullException, while "" or "
                // " gets ArgumentException. A stored message therefore always has at least one
                // non-whitespace character.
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
    /// Order creation data
    /// </summary>
    public sealed class OrderCreateData
    {
        private string _id;

        public OrderCreateData(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Order ID cannot be empty or whitespace.", nameof(id));
            _id = id;
        }

        /// <summary>
        /// Starts Id at string.Empty so the field is not null. Json.NET then fills it through the
        /// Id setter, and the Required.Always attribute makes a payload without "id" fail.
        /// </summary>
        [JsonConstructor]
        public OrderCreateData()
        {
            _id = string.Empty;
        }

        /// <summary>
        /// Created order ID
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
        /// Generated order number
        /// </summary>
        [JsonProperty("order_number")]
        public string OrderNumber { get; set; }
    }
}
