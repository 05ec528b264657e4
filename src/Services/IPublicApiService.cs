/*
 * Declares one asynchronous method per operation, grouped by resource: auth, branches, brands,
 * categories, customer groups, customers, generics, health, jobs, offers, orders, payments,
 * products, providers, SKUs, telemetry and webhook subscriptions. Every method returns
 * Task<JObject>, so callers read results by key through Newtonsoft.Json rather than through typed
 * models. Every body parameter is an untyped object defaulting to null, and keyed methods take
 * their string key before that body. List methods take optional nullable filters. Every method
 * ends with an optional CancellationToken.
 */
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Services
{
    /// <summary>
    /// In the list methods the optional filters come before the token, so passing only a token
    /// needs a named argument, for example GetV1BranchesAsync(cancellationToken: ct). A positional
    /// token would land on the long? page parameter and fail to compile.
    /// </summary>
    public interface IPublicApiService
    {
        /// <summary>Obtiene credenciales OAuth2</summary>
        Task<JObject> GetAuthCredentialsAsync(CancellationToken cancellationToken = default);
        /// <summary>Login vía token</summary>
        Task<JObject> PostAuthLoginAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Logout vía token</summary>
        Task<JObject> PostAuthLogoutAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Renovar Access Token (JWT) usando Refresh Token</summary>
        Task<JObject> PostAuthRefreshAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>[ASYNC 202] Generate a new signed token (deprecated)</summary>
        Task<JObject> PostResilientGenerateAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// This method has no summary of its own. Its parameters match PostResilientGenerateAsync:
        /// an optional untyped body, then the token.
        /// </summary>
        Task<JObject> PostResilientRevokeAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Auth availablle methods status</summary>
        Task<JObject> GetAuthStatusAsync(CancellationToken cancellationToken = default);
        /// <summary>List branches</summary>
        Task<JObject> GetV1BranchesAsync(long? page = default, long? limit = default, string sort = null, bool? active = default, string status = null, string search = null, double? nearLat = default, double? nearLon = default, double? radiusKm = default, CancellationToken cancellationToken = default);
        /// <summary>Create branch</summary>
        Task<JObject> PostV1BranchesAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert branches</summary>
        Task<JObject> PostBranchesBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Delete branch</summary>
        Task<JObject> DeleteV1BranchesAsync(string ivId, CancellationToken cancellationToken = default);
        /// <summary>Get branch</summary>
        Task<JObject> GetV1Branches2Async(string ivId, CancellationToken cancellationToken = default);
        /// <summary>Update branch</summary>
        Task<JObject> PutV1BranchesAsync(string ivId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Update branch working hours</summary>
        Task<JObject> PutBranchesWorkingHoursAsync(string ivId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List brands</summary>
        Task<JObject> GetV1BrandsAsync(long? page = default, long? limit = default, string search = null, bool? hasProducts = default, CancellationToken cancellationToken = default);
        /// <summary>Create brand</summary>
        Task<JObject> PostV1BrandsAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert brands</summary>
        Task<JObject> PostBrandsBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Delete brand</summary>
        Task<JObject> DeleteBrandsCodeAsync(string brandCode, bool? force = default, CancellationToken cancellationToken = default);
        /// <summary>Get brand</summary>
        Task<JObject> GetBrandsCodeAsync(string brandCode, CancellationToken cancellationToken = default);
        /// <summary>Update brand</summary>
        Task<JObject> PutBrandsCodeAsync(string brandCode, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Replace attached products</summary>
        Task<JObject> PatchCodeProductsAsync(string brandCode, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Brands module health</summary>
        Task<JObject> GetBrandsHealthAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// DeleteV1BrandsAsync, GetV1Brands2Async and PutV1BrandsAsync take the same brandCode key
        /// as DeleteBrandsCodeAsync, GetBrandsCodeAsync and PutBrandsCodeAsync above. Unlike
        /// DeleteBrandsCodeAsync, this delete has no force flag.
        /// </summary>
        Task<JObject> DeleteV1BrandsAsync(string brandCode, CancellationToken cancellationToken = default);
        /// <summary>
        /// The 2 suffix keeps this single-brand read apart from GetV1BrandsAsync, the paged list
        /// that shares the base name and whose first parameter is a long? page.
        /// </summary>
        Task<JObject> GetV1Brands2Async(string brandCode, CancellationToken cancellationToken = default);
        /// <summary>
        /// The key comes first and the body second, so a caller with nothing to send can stop after
        /// brandCode and let body default to null.
        /// </summary>
        Task<JObject> PutV1BrandsAsync(string brandCode, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List categories</summary>
        Task<JObject> GetV1CategoriesAsync(long? page = default, long? limit = default, string parent = null, string search = null, bool? hasProducts = default, long? depth = default, CancellationToken cancellationToken = default);
        /// <summary>Create category</summary>
        Task<JObject> PostV1CategoriesAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert categories</summary>
        Task<JObject> PostCategoriesBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Both flags are bool? and default to null, so leaving one out is distinct from passing
        /// false. force and cascade are separate parameters and can be set in any combination.
        /// </summary>
        Task<JObject> DeleteCategoriesCodeAsync(string code, bool? force = default, bool? cascade = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same string code as the delete above. A second read keyed by code appears
        /// further down as GetV1Categories2Async.
        /// </summary>
        Task<JObject> GetCategoriesCodeAsync(string code, CancellationToken cancellationToken = default);
        /// <summary>
        /// As with the other keyed updates, code comes before the optional body.
        /// </summary>
        Task<JObject> PutCategoriesCodeAsync(string code, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a category code plus an optional body. Any destination for the move can only
        /// travel inside that body, since there is no other parameter.
        /// </summary>
        Task<JObject> PatchCodeMoveAsync(string code, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The 2 suffix separates this from PatchCodeProductsAsync, which has the same shape but is
        /// keyed by brandCode.
        /// </summary>
        Task<JObject> PatchCodeProducts2Async(string code, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Categories module health</summary>
        Task<JObject> GetCategoriesHealthAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Both arguments are optional. root is a string and maxDepth a long?, each defaulting to
        /// null, so a bare call passes null for both.
        /// </summary>
        Task<JObject> GetCategoriesTreeAsync(string root = null, long? maxDepth = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// This is a second delete keyed by code, without the force and cascade flags that
        /// DeleteCategoriesCodeAsync offers.
        /// </summary>
        Task<JObject> DeleteV1CategoriesAsync(string code, CancellationToken cancellationToken = default);
        /// <summary>
        /// Numbered 2 to stand apart from GetV1CategoriesAsync, whose first parameter is a long?
        /// page rather than a string code.
        /// </summary>
        Task<JObject> GetV1Categories2Async(string code, CancellationToken cancellationToken = default);
        Task<JObject> PutV1CategoriesAsync(string code, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List customer groups</summary>
        Task<JObject> GetV1CustomerGroupsAsync(long? page = default, long? limit = default, CancellationToken cancellationToken = default);
        /// <summary>Create or update customer group</summary>
        Task<JObject> PostV1CustomerGroupsAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Customer groups are keyed by a plain string id here, while PostV1CustomerGroupsAsync
        /// above takes only a body.
        /// </summary>
        Task<JObject> DeleteV1CustomerGroupsAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// The update takes id, then an optional body, matching the other keyed Put methods.
        /// </summary>
        Task<JObject> PutV1CustomerGroupsAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List customers</summary>
        Task<JObject> GetV1CustomersAsync(long? page = default, long? limit = default, string status = null, string type = null, string search = null, CancellationToken cancellationToken = default);
        /// <summary>Create customer</summary>
        Task<JObject> PostV1CustomersAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert customers</summary>
        Task<JObject> PostCustomersBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Lookup customer by email or phone</summary>
        Task<JObject> GetCustomersLookupAsync(string email = null, string phone = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Search criteria go in the untyped body, whereas GetCustomersLookupAsync above takes
        /// email and phone as separate optional strings.
        /// </summary>
        Task<JObject> PostCustomersSearchAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The address methods sit under one customer, and customerId is always their first
        /// parameter.
        /// </summary>
        Task<JObject> GetCustomersAddressesAsync(string customerId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes customerId and an optional body but no addressId.
        /// </summary>
        Task<JObject> PostCustomersAddressesAsync(string customerId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Delete and update of one address take customerId before addressId. Both are strings, so
        /// swapping them still compiles, and the order must be checked by hand.
        /// </summary>
        Task<JObject> DeleteCustomersAddressesAsync(string customerId, string addressId, CancellationToken cancellationToken = default);
        Task<JObject> PutCustomersAddressesAsync(string customerId, string addressId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The customer-record methods are keyed by id, while the address methods above name the
        /// same kind of key customerId.
        /// </summary>
        Task<JObject> DeleteV1CustomersAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// The 2 suffix sets this apart from GetV1CustomersAsync, the list that takes paging and
        /// filters.
        /// </summary>
        Task<JObject> GetV1Customers2Async(string id, CancellationToken cancellationToken = default);
        Task<JObject> PutV1CustomersAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List generics</summary>
        Task<JObject> GetV1GenericsAsync(long? page = default, long? limit = default, string search = null, bool? hasProducts = default, CancellationToken cancellationToken = default);
        /// <summary>Create generic</summary>
        Task<JObject> PostV1GenericsAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert generics</summary>
        Task<JObject> PostGenericsBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// force is bool? defaulting to null, so omitting it differs from passing false.
        /// DeleteV1GenericsAsync below takes no such flag.
        /// </summary>
        Task<JObject> DeleteGenericsCodeAsync(string genericCode, bool? force = default, CancellationToken cancellationToken = default);
        Task<JObject> GetGenericsCodeAsync(string genericCode, CancellationToken cancellationToken = default);
        Task<JObject> PutGenericsCodeAsync(string genericCode, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Generics module health</summary>
        Task<JObject> GetGenericsHealthAsync(CancellationToken cancellationToken = default);
        /// <summary>Response DSL</summary>
        Task<JObject> PostGenericsSearchAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// This starts a second delete, read and update keyed by genericCode, following the same
        /// pattern as the brand and category groups.
        /// </summary>
        Task<JObject> DeleteV1GenericsAsync(string genericCode, CancellationToken cancellationToken = default);
        Task<JObject> GetV1Generics2Async(string genericCode, CancellationToken cancellationToken = default);
        Task<JObject> PutV1GenericsAsync(string genericCode, object body = null, CancellationToken cancellationToken = default);
        /// <summary>API and database health status (alias)</summary>
        Task<JObject> GetV1HealthAsync(CancellationToken cancellationToken = default);
        /// <summary>API and database health status</summary>
        Task<JObject> GetHealthSystemAsync(CancellationToken cancellationToken = default);
        /// <summary>Check job status</summary>
        Task<JObject> GetV1JobsAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>List offers</summary>
        Task<JObject> GetV1OffersAsync(long? page = default, long? limit = default, string sort = null, string status = null, string offerType = null, string targetScope = null, string organizationAppId = null, string targetIvId = null, string targetBarcode = null, bool? isActive = default, bool? synced = default, string search = null, CancellationToken cancellationToken = default);
        /// <summary>Create offer</summary>
        Task<JObject> PostV1OffersAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert offers</summary>
        Task<JObject> PostOffersBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Delete offer</summary>
        Task<JObject> DeleteV1OffersAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>Get offer</summary>
        Task<JObject> GetV1Offers2Async(string id, CancellationToken cancellationToken = default);
        /// <summary>Update offer</summary>
        Task<JObject> PutV1OffersAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Clone and status change both need the offer id first, followed by an optional body.
        /// </summary>
        Task<JObject> PostOffersCloneAsync(string id, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PatchOffersStatusAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List orders</summary>
        Task<JObject> GetV1OrdersAsync(long? page = default, long? limit = default, string status = null, string paymentStatus = null, string fulfillmentStatus = null, string source = null, string customerEmail = null, string from = null, string to = null, string search = null, string sort = null, double? minAmount = default, double? maxAmount = default, string currency = null, string format = null, string include = null, CancellationToken cancellationToken = default);
        /// <summary>Create order</summary>
        Task<JObject> PostV1OrdersAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Dashboard KPIs agregados (count + sum amount) por moneda y estado canónico</summary>
        Task<JObject> GetV1OrdersDashboardAsync(CancellationToken cancellationToken = default);
        /// <summary>Dashboard como CSV</summary>
        Task<JObject> GetOrdersDashboardExportAsync(CancellationToken cancellationToken = default);
        /// <summary>Métricas + timeseries agregadas desde facts diarias</summary>
        Task<JObject> GetAnalyticsSummaryAsync(string from = null, string to = null, string groupBy = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The bulk delete takes no body and no ids, only the token, while the bulk post below it
        /// takes a body.
        /// </summary>
        Task<JObject> DeleteOrdersBulkAsync(CancellationToken cancellationToken = default);
        Task<JObject> PostOrdersBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Update status for multiple orders</summary>
        Task<JObject> PatchBulkStatusAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Every parameter is optional: cursor, since and include are strings, and limit and wait
        /// are long?. A bare call therefore passes null for all five.
        /// </summary>
        Task<JObject> GetOrdersChangesAsync(string cursor = null, string since = null, long? limit = default, string include = null, long? wait = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// days is a long? defaulting to null, so omitting it is not the same as passing 0.
        /// </summary>
        Task<JObject> GetOrdersExportAsync(long? days = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// This method and GetExportSummaryAsync below take no arguments besides the token.
        /// </summary>
        Task<JObject> GetExportDetailedAsync(CancellationToken cancellationToken = default);
        Task<JObject> GetExportSummaryAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The order item methods take id. The read below also accepts optional format and include
        /// strings, the same two options GetV1OrdersAsync has.
        /// </summary>
        Task<JObject> DeleteV1OrdersAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// When format and include are both null, the only value supplied is the id.
        /// </summary>
        Task<JObject> GetV1Orders2Async(string id, string format = null, string include = null, CancellationToken cancellationToken = default);
        Task<JObject> PutV1OrdersAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The logistics update is a Patch taking id, then an optional body, the same shape as
        /// PatchOrdersStatusAsync further down.
        /// </summary>
        Task<JObject> PatchOrdersLogisticsAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Shipments of one order are listed here, and created by the next method, using the order
        /// id alone.
        /// </summary>
        Task<JObject> GetOrdersShipmentsAsync(string id, CancellationToken cancellationToken = default);
        Task<JObject> PostOrdersShipmentsAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Per-shipment actions take the order id before shipmentId. Both are strings, so passing
        /// them in reverse still compiles.
        /// </summary>
        Task<JObject> PostShipmentsCancelAsync(string id, string shipmentId, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PostShipmentsConfirmAbsentAsync(string id, string shipmentId, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PostShipmentsDocumentsAsync(string id, string shipmentId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Refresh uses the same id, shipmentId, body order as the cancel, confirm-absent and
        /// documents methods above.
        /// </summary>
        Task<JObject> PostShipmentsRefreshAsync(string id, string shipmentId, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> GetOrdersShippingAppsAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// The rates call takes the order id and also sends an optional body, while
        /// GetOrdersShippingAppsAsync above takes only the id.
        /// </summary>
        Task<JObject> PostOrdersShippingRatesAsync(string id, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PatchOrdersStatusAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike GetPaymentsOrdersAsync below, this takes no id, only the optional body.
        /// </summary>
        Task<JObject> PostPaymentsOrdersAsync(object body = null, CancellationToken cancellationToken = default);
        Task<JObject> GetPaymentsOrdersAsync(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Confirm takes the order id and an optional body, following the keyed-action pattern used
        /// across this interface.
        /// </summary>
        Task<JObject> PostOrdersConfirmAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Real-time payment providers status</summary>
        Task<JObject> GetPaymentsStatusAsync(CancellationToken cancellationToken = default);
        /// <summary>API Health check (ping)</summary>
        Task<JObject> GetV1PingAsync(CancellationToken cancellationToken = default);
        /// <summary>List products</summary>
        Task<JObject> GetV1ProductsAsync(long? page = default, long? limit = default, bool? enabled = default, string categoryId = null, string brandId = null, string search = null, bool? isFastMoving = default, bool? isRefrigerated = default, bool? isQuickCommerce = default, bool? hasStock = default, CancellationToken cancellationToken = default);
        /// <summary>Create product</summary>
        Task<JObject> PostV1ProductsAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert products</summary>
        Task<JObject> PostProductsBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The export and products health calls take no arguments besides the token.
        /// </summary>
        Task<JObject> GetProductsExportAsync(CancellationToken cancellationToken = default);
        Task<JObject> GetProductsHealthAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// This ivId-keyed delete, read and update share their shapes with DeleteV1ProductsAsync,
        /// GetV1Products2Async and PutV1ProductsAsync below.
        /// </summary>
        Task<JObject> DeleteProductsIvAsync(string ivId, CancellationToken cancellationToken = default);
        Task<JObject> GetProductsIvAsync(string ivId, CancellationToken cancellationToken = default);
        Task<JObject> PutProductsIvAsync(string ivId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The AI description draft and photo methods are keyed by a parameter named id rather than
        /// ivId, so check which key the caller holds before passing it.
        /// </summary>
        Task<JObject> PostAiDescriptionDraftAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The Post and Put forms of the draft take the same parameters: id, then an optional body.
        /// </summary>
        Task<JObject> PutAiDescriptionDraftAsync(string id, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PostProductsPhotoAsync(string id, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> DeleteV1ProductsAsync(string ivId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The 2 suffix separates this single read from the filtered list GetV1ProductsAsync.
        /// </summary>
        Task<JObject> GetV1Products2Async(string ivId, CancellationToken cancellationToken = default);
        Task<JObject> PutV1ProductsAsync(string ivId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List payment providers</summary>
        Task<JObject> GetV1ProvidersAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// provider is required here, whereas GetProvidersPaylinksAsync below accepts it as
        /// optional alongside orgAppId.
        /// </summary>
        Task<JObject> GetProvidersConfigAsync(string provider, CancellationToken cancellationToken = default);
        /// <summary>List all payment links</summary>
        Task<JObject> GetProvidersPaylinksAsync(string provider = null, string orgAppId = null, CancellationToken cancellationToken = default);
        /// <summary>Generate a new payment link</summary>
        Task<JObject> PostProvidersPaylinksAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Get a payment link by ID</summary>
        Task<JObject> GetProvidersPaylinks2Async(string id, CancellationToken cancellationToken = default);
        /// <summary>
        /// Cancel and capture act on one payment link by id, each with an optional body after it.
        /// </summary>
        Task<JObject> PostPaylinksCancelAsync(string id, object body = null, CancellationToken cancellationToken = default);
        Task<JObject> PostPaylinksCaptureAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>List SKUs</summary>
        Task<JObject> GetV1SkusAsync(CancellationToken cancellationToken = default);
        /// <summary>Create SKU</summary>
        Task<JObject> PostV1SkusAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>Bulk upsert SKUs</summary>
        Task<JObject> PostSkusBulkAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The price feed and SKU health calls take no arguments besides the token.
        /// </summary>
        Task<JObject> GetSkusFeedPricesAsync(CancellationToken cancellationToken = default);
        Task<JObject> GetSkusHealthAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// branchIvId is optional on every single-SKU call and defaults to null.
        /// </summary>
        Task<JObject> DeleteSkusIvAsync(string ivId, string branchIvId = null, CancellationToken cancellationToken = default);
        Task<JObject> GetSkusIvAsync(string ivId, string branchIvId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The body sits before branchIvId, so sending a branch without a body needs
        /// PutSkusIvAsync(ivId, branchIvId: b). A second positional string would be accepted as the
        /// object body instead.
        /// </summary>
        Task<JObject> PutSkusIvAsync(string ivId, object body = null, string branchIvId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The order is the same as the update: ivId, body, branchIvId, token. For example,
        /// PatchIvStockAsync(id, "b1") sends "b1" as the body, not as the branch.
        /// </summary>
        Task<JObject> PatchIvStockAsync(string ivId, object body = null, string branchIvId = null, CancellationToken cancellationToken = default);
        /// <summary>Telemetría pública</summary>
        Task<JObject> GetV1TelemetryAsync(CancellationToken cancellationToken = default);
        /// <summary>List webhook subscriptions</summary>
        Task<JObject> GetV1WebhookSubscriptionsAsync(CancellationToken cancellationToken = default);
        /// <summary>Create webhook subscription</summary>
        Task<JObject> PostV1WebhookSubscriptionsAsync(object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// The subscription methods are keyed by id, and the update below is a Patch rather than a
        /// Put.
        /// </summary>
        Task<JObject> DeleteV1WebhookSubscriptionsAsync(string id, CancellationToken cancellationToken = default);
        Task<JObject> GetV1WebhookSubscriptions2Async(string id, CancellationToken cancellationToken = default);
        Task<JObject> PatchV1WebhookSubscriptionsAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// status is a string and limit a long?, both optional, for the deliveries of one
        /// subscription.
        /// </summary>
        Task<JObject> GetWebhookSubscriptionsDeliveriesAsync(string id, string status = null, long? limit = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Replay needs the subscription id, then the deliveryId. Both are strings, so the compiler
        /// does not catch them in the wrong order.
        /// </summary>
        Task<JObject> PostDeliveriesReplayAsync(string id, string deliveryId, object body = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Rotating the secret takes the subscription id and an optional body.
        /// </summary>
        Task<JObject> PostWebhookSubscriptionsRotateSecretAsync(string id, object body = null, CancellationToken cancellationToken = default);
        /// <summary>Post a test event to the subscriber's URL</summary>
        Task<JObject> PostWebhookSubscriptionsTestAsync(string id, object body = null, CancellationToken cancellationToken = default);
    }
}
