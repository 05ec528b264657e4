namespace BridaRio.Services
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Globalization;
	using global::System.IO;
	using global::System.Threading;
	using global::System.Threading.Tasks;
	using global::Newtonsoft.Json;
	using global::Newtonsoft.Json.Linq;
	using global::System.Net.Http;
	using global::System.Net.Http.Headers;
	using global::BridaRio;
	using global::BridaRio.Client;
	
    /// <summary>
    /// PublicApi operations.
    /// </summary>
    internal sealed class PublicApiService : IPublicApiService
    {

        /// <summary>
        /// This is the shared client that builds and sends every request. The service holds no
        /// other state, so each method is a single build-and-send with no shared mutable data
        /// between calls.
        /// </summary>
        private readonly BaseCalrezoClient _client;

        /// <summary>
        /// Initializes a new instance of the PublicApiService class.
        /// </summary>
        public PublicApiService(BaseCalrezoClient client)
        {
            // No null check is made here. A null client only fails on the first call, when
            // CreateRequest is dereferenced.
            _client = client;
        }

        /// <summary>
        /// Get Auth Credentials
        /// Returns non-secret bootstrap configuration needed by clients.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetAuthCredentialsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/auth/credentials");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Auth Login
        /// Authenticate with username and password to obtain a session JWT.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostAuthLoginAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null body is replaced by an empty anonymous object, so a JSON object is still
            // handed to CreateRequest rather than null. Every other body-taking method below
            // follows the same rule.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/login", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/login", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Auth Logout
        /// Logout and revoke server-side authentication context when supported by backend.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostAuthLogoutAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/logout", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/logout", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Auth Refresh
        /// Refresh an existing session token.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostAuthRefreshAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/refresh", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/refresh", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Resilient Generate
        /// Create a per-client resilient auth code (UUID). Requires Bearer token on **non-TEST** environments; TEST may omit token if backend allows (codes work against TEST Calrezo).
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostResilientGenerateAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/resilient/generate", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/resilient/generate", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Resilient Revoke
        /// Revoke a resilient auth code and clear tracked tokens for that code. Requires Bearer on **non-TEST** environments.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostResilientRevokeAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/resilient/revoke", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/auth/resilient/revoke", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Auth Status
        /// Returns non-secret bootstrap configuration needed by clients.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetAuthStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/auth/status");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Branches
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>
        /// <param name="sort">Sort field, optionally prefixed with - for descending</param>
        /// <param name="active">Filter by active flag; omit for all branches</param>
        /// <param name="status">Filter by branch status</param>
        /// <param name="nearLat">Latitude for Haversine sort and optional radius</param>
        /// <param name="nearLon">Longitude for Haversine sort and optional radius</param>
        /// <param name="radiusKm">When set with near_lat/near_lon, only branches within this distance</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1BranchesAsync(long? page = default(long?), long? limit = default(long?), string sort = default(string), bool? active = default(bool?), string status = default(string), string search = default(string), double? nearLat = default(double?), double? nearLon = default(double?), double? radiusKm = default(double?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only parameters that have a value are added. Omitted filters are left off the URL
            // entirely rather than sent empty, so the server applies its own defaults.
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            // The check is for null only, so an empty string is still sent, as "sort=". Callers
            // that mean "no sort" must pass null, not "".
            if (sort != null)
            {
                query.Add($"sort={EncodeQuery(sort)}");
            }
            if (active.HasValue)
            {
                // This is sent as "true" or "false". When active is null the parameter is absent,
                // which per the parameter docs returns all branches.
                query.Add($"active={EncodeQuery(active.Value)}");
            }
            if (status != null)
            {
                query.Add($"status={EncodeQuery(status)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (nearLat.HasValue)
            {
                // The coordinates are formatted invariantly by EncodeQuery(double), so 29.37 is
                // sent as "near_lat=29.37" under any culture.
                query.Add($"near_lat={EncodeQuery(nearLat.Value)}");
            }
            if (nearLon.HasValue)
            {
                query.Add($"near_lon={EncodeQuery(nearLon.Value)}");
            }
            // radius_km is added independently of near_lat and near_lon. This method does not
            // check that the coordinates are also set.
            if (radiusKm.HasValue)
            {
                query.Add($"radius_km={EncodeQuery(radiusKm.Value)}");
            }
            // The path and query are combined before CreateRequest. With no filters the URL is
            // exactly "/api/v1/branches".
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/branches", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Branches
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1BranchesAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/branches", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/branches", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Branches Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostBranchesBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/branches/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/branches/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Branches
        /// </summary>

        /// <param name="ivId">Branch external id (IV id)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1BranchesAsync(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id is escaped as a single path segment, so a '/' in it becomes "%2F" and cannot
            // reach another route. A null ivId throws ArgumentNullException here, before any
            // request is built.
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Branches2
        /// </summary>

        /// <param name="ivId">Branch external id (IV id)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Branches2Async(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Branches
        /// </summary>

        /// <param name="ivId">Branch external id (IV id)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1BranchesAsync(string ivId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The same escaped path is built in both branches. Only the body differs, with an
            // empty object used when body is null.
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Branches Working Hours
        /// </summary>

        /// <param name="ivId">Branch external id (IV id)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutBranchesWorkingHoursAsync(string ivId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The escaped id sits between fixed segments, so "a b" is sent as
            // "/api/v1/branches/a%20b/working-hours".
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}/working-hours", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/branches/{Uri.EscapeDataString(ivId)}/working-hours", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Brands
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1BrandsAsync(long? page = default(long?), long? limit = default(long?), string search = default(string), bool? hasProducts = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Query parts follow parameter order: page, limit, search, has_products.
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (hasProducts.HasValue)
            {
                // The snake_case names here are the wire names the server expects. They differ
                // from the C# parameter names, so renaming a parameter must not change the string.
                query.Add($"has_products={EncodeQuery(hasProducts.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/brands", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Brands
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1BrandsAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/brands", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/brands", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Brands Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostBrandsBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/brands/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/brands/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Brands Code
        /// </summary>

        /// <param name="brandCode">Brand code</param>
        /// <param name="force">Cascade-delete SKUs tied to this brand&#39;s products; non-deleted products are soft-deleted (TEST/dev UX)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteBrandsCodeAsync(string brandCode, bool? force = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // force is sent only when given. Null leaves the server default, and false is sent
            // explicitly as "force=false".
            var query = new List<string>();
            if (force.HasValue)
            {
                query.Add($"force={EncodeQuery(force.Value)}");
            }
            // The query is appended after the escaped path segment, so any '?' inside brandCode
            // becomes "%3F" and cannot start the query early.
            var request = _client.CreateRequest(HttpMethod.Delete, WithQuery($"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Brands Code
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetBrandsCodeAsync(string brandCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Brands Code
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutBrandsCodeAsync(string brandCode, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Code Products
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PatchCodeProductsAsync(string brandCode, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // HttpMethod has no static Patch member on .NET Framework 4.8, so the method is built
            // from its name. Every PATCH call in this class does the same.
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}/products", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/brands/code/{Uri.EscapeDataString(brandCode)}/products", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Brands Health
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetBrandsHealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/brands/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Brands
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1BrandsAsync(string brandCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This route uses "/brands/{code}" with no "code" segment, while the methods above use
            // "/brands/code/{code}". Both shapes are kept because they are separate server routes.
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/brands/{Uri.EscapeDataString(brandCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Brands2
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Brands2Async(string brandCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/brands/{Uri.EscapeDataString(brandCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Brands
        /// </summary>

        /// <param name="brandCode">Brand code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1BrandsAsync(string brandCode, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/brands/{Uri.EscapeDataString(brandCode)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/brands/{Uri.EscapeDataString(brandCode)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Categories
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1CategoriesAsync(long? page = default(long?), long? limit = default(long?), string parent = default(string), string search = default(string), bool? hasProducts = default(bool?), long? depth = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Query order follows parameter order: page, limit, parent, search, has_products,
            // depth.
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (parent != null)
            {
                query.Add($"parent={EncodeQuery(parent)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (hasProducts.HasValue)
            {
                query.Add($"has_products={EncodeQuery(hasProducts.Value)}");
            }
            if (depth.HasValue)
            {
                // depth is a long, so it is written with invariant digits and no escaping.
                query.Add($"depth={EncodeQuery(depth.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/categories", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Categories
        /// We recommend to use bulk create API for category creation
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1CategoriesAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/categories", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/categories", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Categories Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostCategoriesBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/categories/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/categories/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Categories Code
        /// </summary>

        /// <param name="code">Category code</param>
        /// <param name="force">Detach descendants and products, then remove their SKUs and soft-delete non-deleted products (TEST/dev UX)</param>
        /// <param name="cascade">Soft-delete child categories and descendant categories when true</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteCategoriesCodeAsync(string code, bool? force = default(bool?), bool? cascade = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // force and cascade are independent. Either, both or neither may be sent, and they are
            // added in that order.
            var query = new List<string>();
            if (force.HasValue)
            {
                query.Add($"force={EncodeQuery(force.Value)}");
            }
            if (cascade.HasValue)
            {
                query.Add($"cascade={EncodeQuery(cascade.Value)}");
            }
            // Example: code "A/B" with cascade true gives
            // "/api/v1/categories/code/A%2FB?cascade=true".
            var request = _client.CreateRequest(HttpMethod.Delete, WithQuery($"/api/v1/categories/code/{Uri.EscapeDataString(code)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Categories Code
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetCategoriesCodeAsync(string code, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/categories/code/{Uri.EscapeDataString(code)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Categories Code
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutCategoriesCodeAsync(string code, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/categories/code/{Uri.EscapeDataString(code)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/categories/code/{Uri.EscapeDataString(code)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Code Move
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PatchCodeMoveAsync(string code, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The category code is escaped into the path, and the move target travels only in the
            // body.
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/categories/code/{Uri.EscapeDataString(code)}/move", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/categories/code/{Uri.EscapeDataString(code)}/move", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Code Products2
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PatchCodeProducts2Async(string code, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/categories/code/{Uri.EscapeDataString(code)}/products", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/categories/code/{Uri.EscapeDataString(code)}/products", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Categories Health
        /// supported via simulate endpoint only
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetCategoriesHealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/categories/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Categories Tree
        /// </summary>

        /// <param name="maxDepth">Maximum tree depth to include</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetCategoriesTreeAsync(string root = default(string), long? maxDepth = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // root is escaped as a string, while max_depth is written as an invariant long.
            var query = new List<string>();
            if (root != null)
            {
                query.Add($"root={EncodeQuery(root)}");
            }
            if (maxDepth.HasValue)
            {
                query.Add($"max_depth={EncodeQuery(maxDepth.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/categories/tree", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Categories
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1CategoriesAsync(string code, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/categories/{Uri.EscapeDataString(code)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Categories2
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Categories2Async(string code, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/categories/{Uri.EscapeDataString(code)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Categories
        /// </summary>

        /// <param name="code">Category code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1CategoriesAsync(string code, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/categories/{Uri.EscapeDataString(code)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/categories/{Uri.EscapeDataString(code)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Customer Groups
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1CustomerGroupsAsync(long? page = default(long?), long? limit = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only paging is supported here, and both values are optional.
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/customer-groups", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Customer Groups
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1CustomerGroupsAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/customer-groups", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/customer-groups", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Customer Groups
        /// </summary>

        /// <param name="id">Customer group UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1CustomerGroupsAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customer-groups/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Customer Groups
        /// </summary>

        /// <param name="id">Customer group UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1CustomerGroupsAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/customer-groups/{Uri.EscapeDataString(id)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/customer-groups/{Uri.EscapeDataString(id)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Customers
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>
        /// <param name="status">Comma-separated statuses (e.g. active,inactive,suspended)</param>
        /// <param name="type">Filter by a single customer type</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1CustomersAsync(long? page = default(long?), long? limit = default(long?), string status = default(string), string type = default(string), string search = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // status is passed through as a single comma-separated string. The commas are escaped
            // to "%2C" by EncodeQuery, so "active,inactive" is sent as "status=active%2Cinactive".
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (status != null)
            {
                query.Add($"status={EncodeQuery(status)}");
            }
            if (type != null)
            {
                query.Add($"type={EncodeQuery(type)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/customers", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Customers
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1CustomersAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/customers", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/customers", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Customers Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostCustomersBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/customers/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/customers/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Customers Lookup
        /// </summary>

        /// <param name="email">Customer email</param>
        /// <param name="phone">Customer phone</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetCustomersLookupAsync(string email = default(string), string phone = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Neither value is required by this method. If both are null, the request goes to
            // "/api/v1/customers/lookup" with no query.
            var query = new List<string>();
            if (email != null)
            {
                query.Add($"email={EncodeQuery(email)}");
            }
            if (phone != null)
            {
                query.Add($"phone={EncodeQuery(phone)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/customers/lookup", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Customers Search
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostCustomersSearchAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/customers/search", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/customers/search", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Customers Addresses
        /// </summary>

        /// <param name="customerId">Customer UUID (path parameter name follows OpenAPI)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetCustomersAddressesAsync(string customerId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // customerId is escaped as one path segment before the fixed "/addresses" suffix.
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Customers Addresses
        /// </summary>

        /// <param name="customerId">Customer UUID (path parameter name follows OpenAPI)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostCustomersAddressesAsync(string customerId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Customers Addresses
        /// </summary>

        /// <param name="customerId">Customer UUID</param>
        /// <param name="addressId">Address UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteCustomersAddressesAsync(string customerId, string addressId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both ids are escaped separately, so neither can add a path segment to the other.
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses/{Uri.EscapeDataString(addressId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Customers Addresses
        /// </summary>

        /// <param name="customerId">Customer UUID</param>
        /// <param name="addressId">Address UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutCustomersAddressesAsync(string customerId, string addressId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both path ids are required, and a null in either throws while the path string is
            // being built.
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses/{Uri.EscapeDataString(addressId)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(customerId)}/addresses/{Uri.EscapeDataString(addressId)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Customers
        /// </summary>

        /// <param name="id">Customer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1CustomersAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/customers/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Customers2
        /// </summary>

        /// <param name="id">Customer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Customers2Async(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/customers/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Customers
        /// </summary>

        /// <param name="id">Customer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1CustomersAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(id)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/customers/{Uri.EscapeDataString(id)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Generics
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1GenericsAsync(long? page = default(long?), long? limit = default(long?), string search = default(string), bool? hasProducts = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (hasProducts.HasValue)
            {
                query.Add($"has_products={EncodeQuery(hasProducts.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/generics", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Generics
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1GenericsAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/generics", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/generics", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Generics Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostGenericsBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/generics/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/generics/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Generics Code
        /// </summary>

        /// <param name="genericCode">Generic code</param>
        /// <param name="force">Detach referencing products (clear generic_code to NULL) so the generic can be removed (TEST/dev UX)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteGenericsCodeAsync(string genericCode, bool? force = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // force is optional and, as with the other delete methods, is added only when it has a
            // value.
            var query = new List<string>();
            if (force.HasValue)
            {
                query.Add($"force={EncodeQuery(force.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Delete, WithQuery($"/api/v1/generics/code/{Uri.EscapeDataString(genericCode)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Generics Code
        /// </summary>

        /// <param name="genericCode">Generic code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetGenericsCodeAsync(string genericCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/generics/code/{Uri.EscapeDataString(genericCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Generics Code
        /// </summary>

        /// <param name="genericCode">Generic code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutGenericsCodeAsync(string genericCode, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/generics/code/{Uri.EscapeDataString(genericCode)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/generics/code/{Uri.EscapeDataString(genericCode)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Generics Health
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetGenericsHealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/generics/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Generics Search
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostGenericsSearchAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/generics/search", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/generics/search", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Generics
        /// </summary>

        /// <param name="genericCode">Generic code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1GenericsAsync(string genericCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/generics/{Uri.EscapeDataString(genericCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Generics2
        /// </summary>

        /// <param name="genericCode">Generic code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Generics2Async(string genericCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/generics/{Uri.EscapeDataString(genericCode)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Generics
        /// </summary>

        /// <param name="genericCode">Generic code</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1GenericsAsync(string genericCode, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/generics/{Uri.EscapeDataString(genericCode)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/generics/{Uri.EscapeDataString(genericCode)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Health
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1HealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Health System
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetHealthSystemAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/health/system");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Jobs
        /// </summary>

        /// <param name="id">Async job id (use async&#x3D;true on supported bulk endpoints)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1JobsAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The job id is escaped into the path and has no query.
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/jobs/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Offers
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>
        /// <param name="sort">External sort with optional leading -. External codes map to DB columns: pricing_strategy_code→pricing_strategy, status_code→status, image→image_url, start_date→valid_from, end_date→valid_until (entity fields start_at/end_at are not DB columns).</param>
        /// <param name="status">External code (exact only): draft, scheduled, active, paused, expired, deleted</param>
        /// <param name="offerType">External code (exact only): seasonal, flash_sale, bundle, trade_in, loyalty, clearance, happy_hour, weekend_special, manual, price_rule</param>
        /// <param name="targetScope">External code (exact only): ALL, BRANCH, CATEGORY, BRAND, PRODUCT</param>
        /// <param name="organizationAppId">Filter by organization app UUID (with or without hyphens)</param>
        /// <param name="targetIvId">Exact match on offer.targetIvId</param>
        /// <param name="targetBarcode">Exact match on offer.targetBarcode</param>
        /// <param name="search">Case-insensitive substring match on title and description only</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1OffersAsync(long? page = default(long?), long? limit = default(long?), string sort = default(string), string status = default(string), string offerType = default(string), string targetScope = default(string), string organizationAppId = default(string), string targetIvId = default(string), string targetBarcode = default(string), bool? isActive = default(bool?), bool? synced = default(bool?), string search = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Twelve optional filters are added in parameter order. Each string filter is sent
            // only when non-null, so an empty string is still sent as "name=".
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (sort != null)
            {
                query.Add($"sort={EncodeQuery(sort)}");
            }
            if (status != null)
            {
                query.Add($"status={EncodeQuery(status)}");
            }
            if (offerType != null)
            {
                query.Add($"offer_type={EncodeQuery(offerType)}");
            }
            if (targetScope != null)
            {
                query.Add($"target_scope={EncodeQuery(targetScope)}");
            }
            if (organizationAppId != null)
            {
                // The UUID is passed as given, with or without hyphens. Hyphens are unreserved and
                // are not escaped.
                query.Add($"organization_app_id={EncodeQuery(organizationAppId)}");
            }
            if (targetIvId != null)
            {
                query.Add($"target_iv_id={EncodeQuery(targetIvId)}");
            }
            if (targetBarcode != null)
            {
                query.Add($"target_barcode={EncodeQuery(targetBarcode)}");
            }
            if (isActive.HasValue)
            {
                // The wire name is "is_active", not "isActive".
                query.Add($"is_active={EncodeQuery(isActive.Value)}");
            }
            if (synced.HasValue)
            {
                query.Add($"synced={EncodeQuery(synced.Value)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/offers", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Offers
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1OffersAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/offers", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/offers", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Offers Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostOffersBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/offers/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/offers/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Offers
        /// </summary>

        /// <param name="id">Offer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1OffersAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/offers/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Offers2
        /// </summary>

        /// <param name="id">Offer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Offers2Async(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/offers/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Offers
        /// </summary>

        /// <param name="id">Offer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1OffersAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/offers/{Uri.EscapeDataString(id)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/offers/{Uri.EscapeDataString(id)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Offers Clone
        /// </summary>

        /// <param name="id">Offer UUID (source)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostOffersCloneAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The source offer id goes in the path and any overrides go in the body, which is an
            // empty object when body is null.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/offers/{Uri.EscapeDataString(id)}/clone", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/offers/{Uri.EscapeDataString(id)}/clone", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Offers Status
        /// </summary>

        /// <param name="id">Offer UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PatchOffersStatusAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/offers/{Uri.EscapeDataString(id)}/status", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/offers/{Uri.EscapeDataString(id)}/status", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Orders
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>
        /// <param name="status">Order status (internal, no mapping). Case-sensitive, must match exactly (e.g., CONFIRMED, not confirmed).</param>
        /// <param name="paymentStatus">Payment status (internal, no mapping). Case-sensitive, must match exactly (e.g., PAID, not paid).</param>
        /// <param name="fulfillmentStatus">Fulfillment status (internal, no mapping). Case-sensitive, must match exactly (e.g., DELIVERED, not delivered).</param>
        /// <param name="source">Order source (internal, no mapping). Case-sensitive, must match exactly (e.g., MOBILE_APP, not mobile_app).</param>
        /// <param name="customerEmail">Match orders whose customer email equals or contains this value (case-insensitive)</param>
        /// <param name="from">Range start, inclusive — ISO 8601 date or datetime (same semantics as GET /orders/export)</param>
        /// <param name="to">Range end, inclusive — ISO 8601 date or datetime (same semantics as GET /orders/export)</param>
        /// <param name="search">Substring filter on order_number and customer_email, OR on customer_name when a customer is linked (OpenAPI OrderListDto.search)</param>
        /// <param name="sort">Comma-separated sort fields, optional - prefix for desc. Allowlisted: id, status, paymentStatus, fulfillmentStatus, source, totalAmount, netAmount, taxAmount, shippingAmount, discountAmount, subtotal, createdDate, updatedDate, orderNumber, currency, priority, fulfillmentType. Unknown tokens are ignored server-side.</param>
        /// <param name="currency">ISO 4217 uppercase (e.g., KWD, USD) — must match exactly one of the configured currencies (KWD, USD, AED, SAR, BHD, EGP, GBP). Invalid codes return {success:false,error:&#39;Invalid currency: &lt;code&gt;&#39;,data:null}.</param>
        /// <param name="format">Output format: &#39;envelope&#39; (default, ApiResponseDto with meta.pagination) or &#39;hal&#39; (HAL+JSON with _links and _embedded.orders). Origin: OpenAPI listOrders.</param>
        /// <param name="include">Comma-separated sub-resource names to attach to every order: items, lineItems, line_items, payments, shippingAddresses, shipping_addresses, history, billingAddress. Use &#39;all&#39; as shorthand for all. Origin: OpenAPI listOrders.</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1OrdersAsync(long? page = default(long?), long? limit = default(long?), string status = default(string), string paymentStatus = default(string), string fulfillmentStatus = default(string), string source = default(string), string customerEmail = default(string), string from = default(string), string to = default(string), string search = default(string), string sort = default(string), double? minAmount = default(double?), double? maxAmount = default(double?), string currency = default(string), string format = default(string), string include = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // There are sixteen optional filters, added in parameter order. Values are not
            // validated here, so casing rules on status and the currency list are enforced only by
            // the server.
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (status != null)
            {
                query.Add($"status={EncodeQuery(status)}");
            }
            if (paymentStatus != null)
            {
                query.Add($"payment_status={EncodeQuery(paymentStatus)}");
            }
            if (fulfillmentStatus != null)
            {
                query.Add($"fulfillment_status={EncodeQuery(fulfillmentStatus)}");
            }
            if (source != null)
            {
                query.Add($"source={EncodeQuery(source)}");
            }
            if (customerEmail != null)
            {
                query.Add($"customer_email={EncodeQuery(customerEmail)}");
            }
            // from and to are passed as raw strings. A datetime such as
            // "2026-01-01T00:00:00+03:00" is escaped, with ':' sent as "%3A" and '+' sent as
            // "%2B", so the offset survives.
            if (from != null)
            {
                query.Add($"from={EncodeQuery(from)}");
            }
            if (to != null)
            {
                query.Add($"to={EncodeQuery(to)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (sort != null)
            {
                // sort is one comma-separated string and keeps its "-" prefixes. "-createdDate,id"
                // is sent as "sort=-createdDate%2Cid".
                query.Add($"sort={EncodeQuery(sort)}");
            }
            // Amounts are doubles formatted with "R", so 12.5 is sent as "min_amount=12.5" in any
            // culture.
            if (minAmount.HasValue)
            {
                query.Add($"min_amount={EncodeQuery(minAmount.Value)}");
            }
            if (maxAmount.HasValue)
            {
                query.Add($"max_amount={EncodeQuery(maxAmount.Value)}");
            }
            if (currency != null)
            {
                query.Add($"currency={EncodeQuery(currency)}");
            }
            if (format != null)
            {
                query.Add($"format={EncodeQuery(format)}");
            }
            if (include != null)
            {
                query.Add($"include={EncodeQuery(include)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/orders", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Orders
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1OrdersAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/orders", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/orders", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Orders Dashboard
        /// Dashboard data for orders management
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1OrdersDashboardAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/orders-dashboard");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Orders Dashboard Export
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetOrdersDashboardExportAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/orders-dashboard/export");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Analytics Summary
        /// Aggregate statistics over POS orders within the requested date window.
        /// </summary>

        /// <param name="from">Range start, inclusive — ISO 8601 date or datetime (e.g., 2026-01-01 or 2026-01-01T00:00:00Z). Date-only strings are interpreted as availability.timezone (default UTC). Origin: OpenAPI getAnalyticsSummary.</param>
        /// <param name="to">Range end, inclusive — ISO 8601 date or datetime (e.g., 2026-04-20 or 2026-04-20T23:59:59Z). Date-only strings are interpreted as availability.timezone (default UTC). Origin: OpenAPI getAnalyticsSummary.</param>
        /// <param name="groupBy">Dimension to group / break down results by. If omitted, no breakdown is returned. Origin: OpenAPI getAnalyticsSummary.</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetAnalyticsSummaryAsync(string from = default(string), string to = default(string), string groupBy = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (from != null)
            {
                query.Add($"from={EncodeQuery(from)}");
            }
            if (to != null)
            {
                query.Add($"to={EncodeQuery(to)}");
            }
            if (groupBy != null)
            {
                query.Add($"group_by={EncodeQuery(groupBy)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/orders/analytics/summary", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Orders Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteOrdersBulkAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // This bulk delete sends no body and no query, only the bare path.
            var request = _client.CreateRequest(HttpMethod.Delete, "/api/v1/orders/bulk");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Orders Bulk
        /// </summary>

        /// <returns>
        /// Bulk order update completed (summary of successes and failures)
        /// </returns>
        public async Task<JObject> PostOrdersBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/orders/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/orders/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Bulk Status
        /// </summary>

        /// <returns>
        /// Bulk status update completed (summary)
        /// </returns>
        public async Task<JObject> PatchBulkStatusAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // PATCH is built by name, and the body carries the order ids and the target status.
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), "/api/v1/orders/bulk/status", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), "/api/v1/orders/bulk/status", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Orders Changes
        /// Cursor-based feed of order changes in ascending updatedDate order. Clients advance their position by supplying the previous response&#39;s meta.next_cursor back via the cursor parameter. When meta.has_more is false, the feed is caught up to &apos;now&apos;. The cursor is opaque (base64url-encoded) and should not be decoded by clients. Pre-registration: polling /orders?sort&#x3D;-updatedDate with a tiebreaker filter achieves equivalent results; this endpoint is the cleaner alternative for high-frequency sync. Default sort for /orders is createdDate DESC, which is unsuitable for incremental sync because updates to existing rows do not move them to the top — hence this dedicated cursor-keyed mode.
        /// </summary>

        /// <param name="cursor">Opaque base64url cursor returned as meta.next_cursor from the previous response. Takes precedence over the since parameter. Origin: OpenAPI getOrdersChanges.</param>
        /// <param name="since">ISO 8601 datetime (UTC, with or without Z suffix) used as the implicit floor when cursor is absent. Defaults to 15 minutes ago server-side. Origin: OpenAPI getOrdersChanges.</param>
        /// <param name="limit">Maximum number of orders to return per page. Min 1, max 200, default 50. Origin: OpenAPI getOrdersChanges.</param>
        /// <param name="include">Comma-separated list of related resources to embed per-order. Default &#39;none&#39;. Valid values: none, items, payments, addresses, history, all. Cheaper to omit than to include &quot;all&quot; — the response becomes very large. Origin: OpenAPI getOrdersChanges.</param>
        /// <param name="wait">Long-poll wait time in seconds (0–30). If the change feed is caught up (has_more&#x3D;false), the server holds the connection open for up to this many seconds, returning immediately once it hits its DB pre-wake hook. On timeout the response has empty data and has_more&#x3D;false (clients re-issue with the same cursor). Default 0 = no long-poll (immediate return). Origin: OpenAPI getOrdersChanges.</param>
        public async Task<JObject> GetOrdersChangesAsync(string cursor = default(string), string since = default(string), long? limit = default(long?), string include = default(string), long? wait = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // cursor and since are both sent if both are given. Per the parameter docs the server
            // then prefers the cursor. The cursor is escaped as a whole, so base64url characters
            // pass unchanged.
            var query = new List<string>();
            if (cursor != null)
            {
                query.Add($"cursor={EncodeQuery(cursor)}");
            }
            if (since != null)
            {
                query.Add($"since={EncodeQuery(since)}");
            }
            if (limit.HasValue)
            {
                // The 1 to 200 range is not checked here. Values outside it go to the server as
                // given.
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (include != null)
            {
                query.Add($"include={EncodeQuery(include)}");
            }
            // wait is not clamped to 0 to 30 here. A long-poll can keep the call open for that
            // many seconds, so the cancellation token and the client timeout must allow for it.
            if (wait.HasValue)
            {
                query.Add($"wait={EncodeQuery(wait.Value)}");
            }
            // With no arguments this is "/api/v1/orders/changes", and the server falls back to its
            // own "since" default.
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/orders/changes", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Orders Export
        /// </summary>

        /// <param name="days">Number of days to export (7, 30, 60, 90)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetOrdersExportAsync(long? days = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (days.HasValue)
            {
                // days is not restricted to 7, 30, 60 or 90 on this side.
                query.Add($"days={EncodeQuery(days.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/orders/export", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Export Detailed
        /// Job-based detailed export payload
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetExportDetailedAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/orders/export/detailed");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Export Summary
        /// Lightweight summary for async export workflow
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetExportSummaryAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/orders/export/summary");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Orders
        /// </summary>

        /// <param name="id">Order UUID (no hyphens) or numeric order ID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1OrdersAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/orders/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Orders2
        /// </summary>

        /// <param name="id">Order UUID (no hyphens), numeric order ID, or orderNumber</param>
        /// <param name="format">Output format: &#39;envelope&#39; (default, ApiResponseDto) or &#39;hal&#39; (HAL+JSON with _links+_embedded). Origin: OpenAPI getOrderById.</param>
        /// <param name="include">Comma-separated sub-resource names: lineItems, line_items, payments, shippingAddresses, shipping_addresses, history, billingAddress, items. Use &#39;all&#39; as shorthand. Origin: OpenAPI getOrderById.</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Orders2Async(string id, string format = default(string), string include = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (format != null)
            {
                query.Add($"format={EncodeQuery(format)}");
            }
            if (include != null)
            {
                query.Add($"include={EncodeQuery(include)}");
            }
            // The query is attached after the escaped id. An orderNumber that contains '#' or '?'
            // is escaped into the path instead of starting a fragment or a query.
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery($"/api/v1/orders/{Uri.EscapeDataString(id)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Orders
        /// </summary>

        /// <param name="id">Order UUID (no hyphens) or numeric order ID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1OrdersAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/orders/{Uri.EscapeDataString(id)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/orders/{Uri.EscapeDataString(id)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Orders Logistics
        /// </summary>

        /// <param name="id">Order UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PatchOrdersLogisticsAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/orders/{Uri.EscapeDataString(id)}/logistics", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/orders/{Uri.EscapeDataString(id)}/logistics", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Orders Shipments
        /// List all shipments for an online order.
        /// </summary>

        /// <param name="id">Order UUID</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetOrdersShipmentsAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Orders Shipments
        /// Create a shipment for an online order. Flow: validate order/app → optional getRates when caller omits shippingAmount → createDelivery (optional) → insert online_order_shipments row.
        /// </summary>

        /// <param name="id">Order UUID</param>

        /// <returns>
        /// Shipment row created (and delivery API invoked when enough fields were supplied).
        /// </returns>
        public async Task<JObject> PostOrdersShipmentsAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The body decides whether rates are fetched and whether a delivery is created. This
            // method only chooses the path.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Shipments Cancel
        /// Cancel the delivery at the shipping app (via Calrezo) and mark local shipment status cancelled.
        /// </summary>

        /// <param name="id">Order UUID</param>
        /// <param name="shipmentId">IV shipment id (as stored on shipment row)</param>

        /// <returns>
        /// Cancellation result
        /// </returns>
        public async Task<JObject> PostShipmentsCancelAsync(string id, string shipmentId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both ids are escaped into the path, and an empty JSON object is sent when body is
            // null.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/cancel", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/cancel", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Shipments Confirm Absent
        /// </summary>

        /// <param name="id">Order UUID</param>
        /// <param name="shipmentId">IV shipment id</param>

        /// <returns>
        /// Result of the call (provider-specific JSON)
        /// </returns>
        public async Task<JObject> PostShipmentsConfirmAbsentAsync(string id, string shipmentId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/confirm-absent", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/confirm-absent", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Shipments Documents
        /// Passthrough POST /deliveryDocuments on the shipping app.
        /// </summary>

        /// <param name="id">Order UUID</param>
        /// <param name="shipmentId">IV shipment id</param>

        /// <returns>
        /// Result of the call (provider-specific JSON)
        /// </returns>
        public async Task<JObject> PostShipmentsDocumentsAsync(string id, string shipmentId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/documents", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/documents", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Shipments Refresh
        /// Polls the delivery from the shipping app (GET /deliveries? merchantOrderNumber&#x3D;&lt;order_id&gt;) and updates the local shipment row.
        /// </summary>

        /// <param name="id">Order UUID</param>
        /// <param name="shipmentId">IV shipment id</param>

        /// <returns>
        /// Updated shipment plus raw API response
        /// </returns>
        public async Task<JObject> PostShipmentsRefreshAsync(string id, string shipmentId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/refresh", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipments/{Uri.EscapeDataString(shipmentId)}/refresh", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Orders Shipping Apps
        /// </summary>

        /// <param name="id">Order UUID (hyphens optional)</param>
        public async Task<JObject> GetOrdersShippingAppsAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipping-apps");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Orders Shipping Rates
        /// Request shipping rates from all eligible apps for the branch’s organization.
        /// </summary>

        /// <param name="id">Order UUID (path param; not part of JSON body per OpenAPI)</param>
        public async Task<JObject> PostOrdersShippingRatesAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The order id is sent only in the path, not added to the body.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipping-rates", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/orders/{Uri.EscapeDataString(id)}/shipping-rates", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch Orders Status
        /// Same behavior as PUT status transition (maps to orders.service.updateOrderStatus).
        /// </summary>

        /// <param name="id">Order UUID</param>

        /// <returns>
        /// OK
        /// </returns>
        public async Task<JObject> PatchOrdersStatusAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/orders/{Uri.EscapeDataString(id)}/status", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/orders/{Uri.EscapeDataString(id)}/status", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Payments Orders
        /// Creates a Tap Payments GoSell transaction via HyperPay and returns the transaction ID. The caller then opens the payment URL (data.transaction.url) in a WebView. Tap redirects to CALLBACK_ORIGIN on completion, where payment is verified internally. Supports Cards, KNET, Apple Pay, Google Pay, Samsung Pay.
        /// </summary>
        public async Task<JObject> PostPaymentsOrdersAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/payments/orders", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/payments/orders", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Payments Orders
        /// Checks the status of a payment via KNETProvider.PaymentStatus (IsBalanceInquiry&#x3D;true, no debit).
        /// </summary>

        /// <param name="id">Payment ID (from KNET + Apple Pay response data.paymentID)</param>
        public async Task<JObject> GetPaymentsOrdersAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/payments/orders/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Orders Confirm
        /// Called after a payment completes (KNET success or Apple Pay token processed). Registers the pending order: stock is deducted, order record is inserted, delivery is scheduled via Calrezo Business. On KNET gateway side, the payment must be confirmed before calling this.
        /// </summary>

        /// <param name="id">Order UUID to confirm</param>
        public async Task<JObject> PostOrdersConfirmAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The order id is escaped into the path under "/payments/orders", which is a different
            // tree from "/api/v1/orders".
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/payments/orders/{Uri.EscapeDataString(id)}/confirm", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/payments/orders/{Uri.EscapeDataString(id)}/confirm", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Payments Status
        /// </summary>
        public async Task<JObject> GetPaymentsStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/payments/status");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Ping
        /// Returns the authenticated org context derived from the resilient token — no provider credentials are needed or used in the response. Useful for verifying that a resilient token is correctly bound to its org app.
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1PingAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/ping");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Products
        /// </summary>

        /// <param name="page">Page number (1-based)</param>
        /// <param name="limit">Items per page </param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1ProductsAsync(long? page = default(long?), long? limit = default(long?), bool? enabled = default(bool?), string categoryId = default(string), string brandId = default(string), string search = default(string), bool? isFastMoving = default(bool?), bool? isRefrigerated = default(bool?), bool? isQuickCommerce = default(bool?), bool? hasStock = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (page.HasValue)
            {
                query.Add($"page={EncodeQuery(page.Value)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            if (enabled.HasValue)
            {
                query.Add($"enabled={EncodeQuery(enabled.Value)}");
            }
            if (categoryId != null)
            {
                query.Add($"category_id={EncodeQuery(categoryId)}");
            }
            if (brandId != null)
            {
                query.Add($"brand_id={EncodeQuery(brandId)}");
            }
            if (search != null)
            {
                query.Add($"search={EncodeQuery(search)}");
            }
            if (isFastMoving.HasValue)
            {
                query.Add($"is_fast_moving={EncodeQuery(isFastMoving.Value)}");
            }
            if (isRefrigerated.HasValue)
            {
                query.Add($"is_refrigerated={EncodeQuery(isRefrigerated.Value)}");
            }
            if (isQuickCommerce.HasValue)
            {
                query.Add($"is_quick_commerce={EncodeQuery(isQuickCommerce.Value)}");
            }
            if (hasStock.HasValue)
            {
                query.Add($"has_stock={EncodeQuery(hasStock.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/products", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Products
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1ProductsAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/products", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/products", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Products Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostProductsBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/products/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/products/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Products Export
        /// No query parameters
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetProductsExportAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/products/export");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Products Health
        /// 200 OK, no body in source operation (response schema omitted in YAML)
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetProductsHealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/products/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Products IV
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteProductsIvAsync(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Products IV
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetProductsIvAsync(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Products IV
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutProductsIvAsync(string ivId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/iv/{Uri.EscapeDataString(ivId)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Ai Description Draft
        /// Returns HTTP 201 Created per OpenAPI. Generates a bilingual (English + Arabic) AI description draft. Credential rotation: retries across all analyzer org apps in round-robin order until one succeeds.
        /// </summary>

        /// <returns>
        /// Draft generated successfully
        /// </returns>
        public async Task<JObject> PostAiDescriptionDraftAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The product id is escaped into the path, and the request body is an empty object
            // when body is null.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/products/{Uri.EscapeDataString(id)}/ai-description/draft", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/products/{Uri.EscapeDataString(id)}/ai-description/draft", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Ai Description Draft
        /// Upserts AI description draft and context. Context hash is computed server-side.
        /// </summary>

        /// <returns>
        /// Draft stored successfully
        /// </returns>
        public async Task<JObject> PutAiDescriptionDraftAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/{Uri.EscapeDataString(id)}/ai-description/draft", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/{Uri.EscapeDataString(id)}/ai-description/draft", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Products Photo
        /// Loads the setting_key&#x3D;Default company_url from application settings, then builds customImages[].url as {companyUrl}/{imageName} when a filename is supplied (optionally with per-image alt). Each entry must include exactly one of imageName or mediaId (not both).
        /// </summary>

        /// <param name="id">IV product id (product_system_configurations.iv_product_id)</param>

        /// <returns>
        /// Product customImages updated; may include media upload errorLog on partial failures.
        /// </returns>
        public async Task<JObject> PostProductsPhotoAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The image entries travel in the body, and this method does not check whether each
            // one has imageName or mediaId.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/products/{Uri.EscapeDataString(id)}/photo", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/products/{Uri.EscapeDataString(id)}/photo", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Products
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> DeleteV1ProductsAsync(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/products/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Products2
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1Products2Async(string ivId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/products/{Uri.EscapeDataString(ivId)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put V1 Products
        /// </summary>

        /// <param name="ivId">Product IV id</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutV1ProductsAsync(string ivId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/{Uri.EscapeDataString(ivId)}", new { }) : _client.CreateRequest(HttpMethod.Put, $"/api/v1/products/{Uri.EscapeDataString(ivId)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Providers
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1ProvidersAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/providers");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Providers Config
        /// </summary>

        /// <param name="provider">Provider key</param>

        /// <returns>
        /// Credentials for this org/provider. 404 if org has no access for that provider.
        /// </returns>
        public async Task<JObject> GetProvidersConfigAsync(string provider, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/providers/config/{Uri.EscapeDataString(provider)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Providers Paylinks
        /// </summary>

        /// <returns>
        /// Paginated list of paylinks
        /// </returns>
        public async Task<JObject> GetProvidersPaylinksAsync(string provider = default(string), string orgAppId = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both filters are optional strings, sent only when non-null.
            var query = new List<string>();
            if (provider != null)
            {
                query.Add($"provider={EncodeQuery(provider)}");
            }
            if (orgAppId != null)
            {
                query.Add($"org_app_id={EncodeQuery(orgAppId)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery("/api/v1/providers/paylinks", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Providers Paylinks
        /// </summary>

        /// <returns>
        /// Paylink created
        /// </returns>
        public async Task<JObject> PostProvidersPaylinksAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/providers/paylinks", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/providers/paylinks", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Providers Paylinks2
        /// </summary>

        /// <returns>
        /// OK
        /// </returns>
        public async Task<JObject> GetProvidersPaylinks2Async(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/providers/paylinks/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Paylinks Cancel
        /// </summary>

        /// <returns>
        /// Result of the call (provider-specific JSON)
        /// </returns>
        public async Task<JObject> PostPaylinksCancelAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/providers/paylinks/{Uri.EscapeDataString(id)}/cancel", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/providers/paylinks/{Uri.EscapeDataString(id)}/cancel", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Paylinks Capture
        /// </summary>

        /// <returns>
        /// Result of the call (provider-specific JSON)
        /// </returns>
        public async Task<JObject> PostPaylinksCaptureAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/providers/paylinks/{Uri.EscapeDataString(id)}/capture", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/providers/paylinks/{Uri.EscapeDataString(id)}/capture", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Skus
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1SkusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/skus");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Skus
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostV1SkusAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/skus", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/skus", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Skus Bulk
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PostSkusBulkAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/skus/bulk", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/skus/bulk", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Skus Feed Prices
        /// </summary>
        public async Task<JObject> GetSkusFeedPricesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/skus/feed-prices");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Skus Health
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetSkusHealthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/skus/health");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete Skus IV
        /// </summary>

        /// <param name="ivId">SKU IV id</param>
        /// <param name="branchIvId">Branch IV id (type inferred when SKU exists on one branch; set for explicit multi-branch rows)</param>

        /// <returns>
        /// Processed
        /// </returns>
        public async Task<JObject> DeleteSkusIvAsync(string ivId, string branchIvId = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // branch_iv_id is added only when given. Otherwise the path alone identifies the SKU.
            var query = new List<string>();
            if (branchIvId != null)
            {
                query.Add($"branch_iv_id={EncodeQuery(branchIvId)}");
            }
            var request = _client.CreateRequest(HttpMethod.Delete, WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Skus IV
        /// </summary>

        /// <param name="ivId">SKU IV id</param>
        /// <param name="branchIvId">Branch IV id (type inferred when SKU exists on one branch; set for explicit multi-branch rows)</param>

        /// <returns>
        /// Processed
        /// </returns>
        public async Task<JObject> GetSkusIvAsync(string ivId, string branchIvId = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (branchIvId != null)
            {
                query.Add($"branch_iv_id={EncodeQuery(branchIvId)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Put Skus IV
        /// </summary>

        /// <param name="ivId">SKU IV id</param>
        /// <param name="branchIvId">Branch IV id (optional; same as bulk body)</param>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> PutSkusIvAsync(string ivId, object body = default(object), string branchIvId = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            // The query is built before the request, because the PUT URL must carry branch_iv_id
            // alongside the body.
            var query = new List<string>();
            if (branchIvId != null)
            {
                query.Add($"branch_iv_id={EncodeQuery(branchIvId)}");
            }
            // Both branches use the same URL with the query attached, and only the body differs.
            var request = body == null ? _client.CreateRequest(HttpMethod.Put, WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}", query), new { }) : _client.CreateRequest(HttpMethod.Put, WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}", query), body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch IV Stock
        /// The pricing-rule middleware performs an early return for OPTIONS/GET/HEAD/DELETE on /api/v1/skus; it does not alter this PATCH behavior.
        /// </summary>

        /// <param name="ivId">SKU IV id</param>
        /// <param name="branchIvId">Branch IV id (optional; same as bulk body)</param>

        /// <returns>
        /// Stock updated
        /// </returns>
        public async Task<JObject> PatchIvStockAsync(string ivId, object body = default(object), string branchIvId = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            var query = new List<string>();
            if (branchIvId != null)
            {
                query.Add($"branch_iv_id={EncodeQuery(branchIvId)}");
            }
            // The PATCH method is built by name, the optional branch query is appended, and an
            // empty object is sent when body is null.
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}/stock", query), new { }) : _client.CreateRequest(new HttpMethod("PATCH"), WithQuery($"/api/v1/skus/iv/{Uri.EscapeDataString(ivId)}/stock", query), body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Telemetry
        /// </summary>

        /// <returns>
        /// Request completed successfully. Response body schema is omitted in this YAML source, so the JSON payload is exposed as JObject.
        /// </returns>
        public async Task<JObject> GetV1TelemetryAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/telemetry");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Webhook Subscriptions
        /// </summary>
        public async Task<JObject> GetV1WebhookSubscriptionsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/webhook-subscriptions");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post V1 Webhook Subscriptions
        /// </summary>
        public async Task<JObject> PostV1WebhookSubscriptionsAsync(object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, "/api/v1/webhook-subscriptions", new { }) : _client.CreateRequest(HttpMethod.Post, "/api/v1/webhook-subscriptions", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Delete V1 Webhook Subscriptions
        /// </summary>

        /// <param name="id">Subscription ID</param>
        public async Task<JObject> DeleteV1WebhookSubscriptionsAsync(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get V1 Webhook Subscriptions2
        /// </summary>

        /// <param name="id">Subscription ID</param>
        public async Task<JObject> GetV1WebhookSubscriptions2Async(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}");
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Patch V1 Webhook Subscriptions
        /// </summary>

        /// <param name="id">Subscription ID</param>

        /// <returns>
        /// OK
        /// </returns>
        public async Task<JObject> PatchV1WebhookSubscriptionsAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}", new { }) : _client.CreateRequest(new HttpMethod("PATCH"), $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Get Webhook Subscriptions Deliveries
        /// </summary>

        /// <param name="id">Subscription ID</param>
        /// <param name="status">Filter: pending, delivered, failed, dead</param>
        /// <param name="limit">Max items (default 50)</param>

        /// <returns>
        /// List of delivery attempts
        /// </returns>
        public async Task<JObject> GetWebhookSubscriptionsDeliveriesAsync(string id, string status = default(string), long? limit = default(long?), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only status and limit are supported. Null leaves each one to the server default.
            var query = new List<string>();
            if (status != null)
            {
                query.Add($"status={EncodeQuery(status)}");
            }
            if (limit.HasValue)
            {
                query.Add($"limit={EncodeQuery(limit.Value)}");
            }
            var request = _client.CreateRequest(HttpMethod.Get, WithQuery($"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/deliveries", query));
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Deliveries Replay
        /// </summary>

        /// <param name="id">Subscription ID</param>
        /// <param name="deliveryId">Delivery ID</param>

        /// <returns>
        /// Replayed delivery
        /// </returns>
        public async Task<JObject> PostDeliveriesReplayAsync(string id, string deliveryId, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both ids are escaped as separate path segments before the fixed "/replay" suffix.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/deliveries/{Uri.EscapeDataString(deliveryId)}/replay", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/deliveries/{Uri.EscapeDataString(deliveryId)}/replay", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Webhook Subscriptions Rotate Secret
        /// </summary>

        /// <param name="id">Subscription ID</param>

        /// <returns>
        /// New secret shown (once)
        /// </returns>
        public async Task<JObject> PostWebhookSubscriptionsRotateSecretAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            // An empty JSON object is still sent when body is null, because this route is a POST.
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/rotate-secret", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/rotate-secret", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }

        /// <summary>
        /// Post Webhook Subscriptions Test
        /// </summary>

        /// <param name="id">Subscription ID</param>

        /// <returns>
        /// Test webhook fired
        /// </returns>
        public async Task<JObject> PostWebhookSubscriptionsTestAsync(string id, object body = default(object), CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = body == null ? _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/test", new { }) : _client.CreateRequest(HttpMethod.Post, $"/api/v1/webhook-subscriptions/{Uri.EscapeDataString(id)}/test", body);
            return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken);
        }
    
        /// <summary>
        /// String query values are escaped with Uri.EscapeDataString, so reserved characters such
        /// as '&amp;', '=', '+', '#' and spaces cannot split or corrupt the query. For example
        /// "a&amp;b c" becomes "a%26b%20c". A null value would throw here, which is why every
        /// caller checks for null before calling.
        /// </summary>
        private static string EncodeQuery(string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Longs need no escaping because invariant digits and an optional leading '-' are all
        /// URL-safe. InvariantCulture keeps thread-culture digit grouping or native digits out of
        /// the value, so -5 is always sent as "-5".
        /// </summary>
        private static string EncodeQuery(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The "R" round-trip format with InvariantCulture keeps the decimal point a '.' whatever
        /// the thread culture is, and keeps enough digits to read back the same double. A
        /// comma-decimal culture would otherwise turn 29.37 into "29,37". The result is still
        /// escaped because exponent forms carry a '+': 1E+20 is formatted as "1E+20" and sent as
        /// "1E%2B20", so the server does not read the '+' as a space.
        /// </summary>
        private static string EncodeQuery(double value)
        {
            return Uri.EscapeDataString(value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// bool.ToString() would give "True" or "False". This spells the lowercase forms out
        /// explicitly, so the wire value never depends on framework casing.
        /// </summary>
        private static string EncodeQuery(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// An empty list returns the bare path with no trailing '?'. Otherwise the parts are joined
        /// with '&amp;' in the order they were added. For example ["page=2","limit=50"] on
        /// "/api/v1/brands" gives "/api/v1/brands?page=2&amp;limit=50". The parts must already be
        /// encoded, because nothing is escaped here.
        /// </summary>
        private static string WithQuery(string path, List<string> query)
        {
            return query.Count == 0 ? path : $"{path}?{string.Join("&", query)}";
        }
    }
}
