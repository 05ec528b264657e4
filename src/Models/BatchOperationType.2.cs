using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Batch operation type
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BatchOperationType
    {
        /// <summary>Create a product</summary>
        CreateProduct,

        /// <summary>Update a product</summary>
        UpdateProduct,

        /// <summary>Delete a product</summary>
        DeleteProduct,

        /// <summary>Create a branch</summary>
        CreateBranch,

        /// <summary>Update a branch</summary>
        UpdateBranch,

        /// <summary>Delete a branch</summary>
        DeleteBranch,

        /// <summary>Create a SKU</summary>
        CreateSku,

        /// <summary>Update a SKU</summary>
        UpdateSku,

        /// <summary>Delete a SKU</summary>
        DeleteSku
    }
}
