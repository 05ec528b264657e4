using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Branch status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BranchStatus
    {
        /// <summary>New branch</summary>
        New,

        /// <summary>Pending approval</summary>
        Pending,

        /// <summary>Verifying</summary>
        Verifying,

        /// <summary>Published/Active</summary>
        Published,

        /// <summary>Rejected</summary>
        Rejected,

        /// <summary>Terminated</summary>
        Terminated
    }
}
