/*
 * Batch operation kinds, serialized by Newtonsoft as their member names rather than integers.
 */
namespace BridaRio.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(StringEnumConverter))]
public enum BatchOperationType
{
    CreateProduct,
    UpdateProduct,
    DeleteProduct,
    CreateBranch,
    UpdateBranch,
    DeleteBranch,
    CreateSku,
    UpdateSku,
    DeleteSku
}
