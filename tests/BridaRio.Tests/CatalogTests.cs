/*
 * Exercises the brand, category and generic endpoints through the raw IPublicApiService, whose
 * calls return JObject payloads read here by their snake_case keys. xUnit builds a fresh instance
 * per test, so InitializeAsync gives each test its own client from the shared fixture and
 * DisposeAsync releases it. Every code comes from Code with a random suffix, so rows from tests
 * sharing the server never collide and a search by that code sees only the current test's rows.
 * Tests create records, call the list, read, move, update and delete routes, then assert on page
 * shape, server-side filters and the typed exceptions that refusals become. The last test checks
 * GenericRequest name rules locally, with no request.
 */
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Services;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using BridaRio.Models;

namespace BridaRio.Tests;

/// <summary>Brands, categories and generics through the raw API (IPublicApiService).</summary>
[Collection("stand-in")]
public sealed class CatalogTests(StandInFixture server) : IAsyncLifetime
{
    /// <summary>
    /// Null until InitializeAsync runs; Api dereferences it with the null-forgiving operator, so
    /// touching Api earlier throws NullReferenceException.
    /// </summary>
    private CalrezoClient? _client;

    public async Task InitializeAsync() => _client = await server.ClientAsync();

    /// <summary>
    /// The null-conditional dispose covers a test whose InitializeAsync failed before assigning the
    /// client.
    /// </summary>
    public Task DisposeAsync()
    {
        _client?.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, and the first 10 are kept, so
    /// Code("bulk") yields "bulk" plus 10 hex characters, 14 in all.
    /// </summary>
    private static string Code(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Projects one string field from each item of the page's "data" array, keeping server order,
    /// so the array equality assertions also check ordering; the field defaults to brand_code and
    /// is overridden for categories and generics.
    /// </summary>
    private static string[] Codes(JObject page, string field = "brand_code") =>
        page["data"]!.Select(d => (string)d[field]!).ToArray();

    private IPublicApiService Api => _client!.GetUnderlyingClient().PublicApi;

    [Fact]
    public async Task Brands_bulk_upserted_are_paged_filtered_and_counted_by_health()
    {
        var tag = Code("bulk");
        // The fourth entry has no BrandCode and is expected to be reported as a per-item error
        // while the other three are still processed; only the first brand gets a product, which
        // the hasProducts filter relies on.
        var bulk = await Api.PostBrandsBulkAsync(new
        {
            Brands = new object[]
            {
                new { BrandCode = tag + "a", NameEn = "A", Products = new[] { "p-" + tag } },
                new { BrandCode = tag + "b", NameEn = "B" },
                new { BrandCode = tag + "c", NameEn = "C" },
                new { NameEn = "no code" }
            }
        });
        // Posting an existing code again with only NameAr is expected to count as an update, and
        // the later page read shows that name_ar took effect.
        var again = await Api.PostBrandsBulkAsync(new { Brands = new[] { new { BrandCode = tag + "c", NameAr = "ج" } } });

        // With limit 2 over the three matching brands, page 1 holds a and b with has_next true,
        // and page 2 holds only c with has_next false; total_count is 3 on either page.
        var first = await Api.GetV1BrandsAsync(page: 1, limit: 2, search: tag);
        var last = await Api.GetV1BrandsAsync(page: 2, limit: 2, search: tag);
        var withProducts = await Api.GetV1BrandsAsync(search: tag, hasProducts: true);
        var health = await Api.GetBrandsHealthAsync();

        // processed counts the three valid entries, and the error's index is 3, the zero-based
        // position of the entry without a code.
        Assert.Equal(3, (int)bulk["data"]!["processed"]!);
        Assert.Equal(3, (int)bulk["data"]!["errors"]![0]!["index"]!);
        Assert.Equal(1, (int)again["data"]!["updated"]!);
        Assert.Equal(new[] { tag + "a", tag + "b" }, Codes(first));
        Assert.True((bool)first["has_next"]!);
        Assert.Equal(new[] { tag + "c" }, Codes(last));
        Assert.False((bool)last["has_next"]!);
        Assert.Equal(3, (int)last["total_count"]!);
        Assert.Equal("ج", (string)last["data"]![0]!["name_ar"]!);
        Assert.Equal(new[] { tag + "a" }, Codes(withProducts));
        // Health counts every brand on the shared server, including other tests' rows, so only a
        // lower bound is asserted.
        Assert.True((int)health["total_count"]! >= 3);
    }

    [Fact]
    public async Task Brand_is_created_read_updated_and_deleted_by_code()
    {
        var code = Code("brand");

        var created = await Api.PostV1BrandsAsync(new { BrandCode = code, NameEn = "Acme" });
        // The PUT carries only NameAr, and the read below still shows name_en "Acme", so fields
        // left out of the body keep their values.
        var updated = await Api.PutBrandsCodeAsync(code, new { NameAr = "أكمي" });
        var read = await Api.GetBrandsCodeAsync(code);
        var deleted = await Api.DeleteBrandsCodeAsync(code);

        Assert.False(string.IsNullOrEmpty((string)created["id"]!));
        Assert.Equal("أكمي", (string)updated["name_ar"]!);
        Assert.Equal("Acme", (string)read["name_en"]!);
        Assert.Equal(created["id"], read["id"]);
        // The delete response lists the removed codes under "deleted".
        Assert.Equal(code, (string)deleted["deleted"]![0]!);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => Api.GetBrandsCodeAsync(code));
    }

    [Fact]
    public async Task Brand_products_are_replaced_and_a_brand_with_products_is_deleted_only_with_force()
    {
        var code = Code("brand");
        await Api.PostV1BrandsAsync(new { BrandCode = code, NameEn = "Acme", Products = new[] { "p1" } });

        // The patch replaces the product list rather than appending to it: p1 is gone and exactly
        // p2 and p3 remain.
        var replaced = await Api.PatchCodeProductsAsync(code, new { Products = new List<string> { "p2", "p3" } });
        // A brand that still has products is refused without force as a conflict, and the message
        // is expected to mention force.
        var refused = await Assert.ThrowsAsync<CalrezoConflictException>(() => Api.DeleteBrandsCodeAsync(code, force: false));
        await Api.DeleteBrandsCodeAsync(code, force: true);

        Assert.Equal(new[] { "p2", "p3" }, replaced["products"]!.Values<string>());
        Assert.True((bool)replaced["has_products"]!);
        Assert.Contains("force", refused.Message);
        // After the forced delete the brand is gone, so even a patch with an empty list is not
        // found.
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => Api.PatchCodeProductsAsync(code, new { Products = new string[0] }));
    }

    [Fact]
    public async Task Create_refuses_a_taken_code_and_a_missing_code()
    {
        var code = Code("brand");
        await Api.PostV1BrandsAsync(new { BrandCode = code, NameEn = "Acme" });

        await Assert.ThrowsAsync<CalrezoConflictException>(() => Api.PostV1BrandsAsync(new { BrandCode = code, NameEn = "Twice" }));
        // Called with no body argument, the create is refused with a validation error that names
        // generic_code.
        var missing = await Assert.ThrowsAsync<CalrezoValidationException>(() => Api.PostV1GenericsAsync());

        Assert.Contains(missing.ValidationErrors, e => e.Field == "generic_code");
    }

    [Fact]
    public async Task Categories_bulk_upserted_form_a_tree_listed_by_parent_depth_and_health()
    {
        var root = Code("cat");
        // All codes start with root, so a search for root matches the whole tree; other is a
        // sibling of child, and grandchild sits two levels below root.
        var (child, grandchild, other) = (root + "-a", root + "-a-1", root + "-b");
        await Api.PostCategoriesBulkAsync(new
        {
            Categories = new object[]
            {
                new { CategoryCode = root, NameEn = "Root" },
                new { CategoryCode = child, NameEn = "Child", ParentCode = root },
                new { CategoryCode = grandchild, NameEn = "Grandchild", ParentCode = child },
                new { CategoryCode = other, NameEn = "Other", ParentCode = root }
            }
        });

        // maxDepth 2 is expected to return root with child and other under it, and child with no
        // children, so grandchild at the third level is cut off.
        var tree = await Api.GetCategoriesTreeAsync(root: root, maxDepth: 2);
        // The parent filter returns direct children only, so grandchild is left out.
        var children = await Api.GetV1CategoriesAsync(parent: root);
        // With depth 2 grandchild is included, and the expected order child, grandchild, other
        // matches sorting the codes root-a, root-a-1, root-b.
        var twoLevels = await Api.GetV1CategoriesAsync(page: 1, limit: 10, parent: root, search: root, depth: 2);
        var health = await Api.GetCategoriesHealthAsync();

        var top = tree["data"]![0]!;
        Assert.Equal(root, (string)top["category_code"]!);
        Assert.Equal(new[] { child, other }, top["children"]!.Select(c => (string)c["category_code"]!));
        Assert.Empty(top["children"]![0]!["children"]!);
        Assert.Equal(new[] { child, other }, Codes(children, "category_code"));
        Assert.Equal(new[] { child, grandchild, other }, Codes(twoLevels, "category_code"));
        Assert.True((int)health["total_count"]! >= 4);
    }

    [Fact]
    public async Task Category_is_created_updated_moved_given_products_and_read_by_code()
    {
        // Two separate Code calls give two independent random codes.
        var (parent, code) = (Code("cat"), Code("cat"));
        await Api.PostV1CategoriesAsync(new { CategoryCode = parent, NameEn = "Parent" });
        await Api.PostV1CategoriesAsync(new { CategoryCode = code, NameEn = "Old" });

        await Api.PutCategoriesCodeAsync(code, new { NameEn = "New" });
        // The move response carries the new parent_code.
        var moved = await Api.PatchCodeMoveAsync(code, new { ParentCode = parent });
        await Api.PatchCodeProducts2Async(code, new { Products = new[] { "p1" } });
        var read = await Api.GetCategoriesCodeAsync(code);
        var withProducts = await Api.GetV1CategoriesAsync(parent: parent, hasProducts: true);
        // This runs after code was moved under parent, so making parent a child of code would form
        // a cycle; it is expected to fail validation on parent_code.
        var cycle = await Assert.ThrowsAsync<CalrezoValidationException>(() => Api.PatchCodeMoveAsync(parent, new { ParentCode = code }));

        Assert.Equal(parent, (string)moved["parent_code"]!);
        Assert.Equal("New", (string)read["name_en"]!);
        Assert.Equal(1, (int)read["product_count"]!);
        Assert.Equal(new[] { code }, Codes(withProducts, "category_code"));
        Assert.Contains(cycle.ValidationErrors, e => e.Field == "parent_code");
    }

    [Fact]
    public async Task Category_with_children_is_deleted_only_with_cascade_which_removes_the_subtree()
    {
        var root = Code("cat");
        await Api.PostCategoriesBulkAsync(new
        {
            Categories = new object[]
            {
                new { CategoryCode = root, NameEn = "Root" },
                new { CategoryCode = root + "-a", NameEn = "Child", ParentCode = root },
                new { CategoryCode = root + "-a-1", NameEn = "Grandchild", ParentCode = root + "-a" }
            }
        });

        // Without cascade, a category that has children is refused as a conflict.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => Api.DeleteCategoriesCodeAsync(root));
        // Cascade removes the root and both descendants, so three codes come back under "deleted".
        var deleted = await Api.DeleteCategoriesCodeAsync(root, cascade: true);

        Assert.Equal(3, deleted["deleted"]!.Count());
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => Api.GetCategoriesCodeAsync(root + "-a-1"));
    }

    [Fact]
    public async Task Generics_bulk_upserted_are_listed_searched_and_counted_by_health()
    {
        // The tag is upper-case while the search below uses lower-case "paracetamol", so the
        // search is expected to match regardless of case.
        var tag = Code("GEN");
        await Api.PostGenericsBulkAsync(new
        {
            Generics = new object[]
            {
                new { GenericCode = tag + "A", NameEn = "Paracetamol " + tag, Products = new[] { "p1" } },
                new { GenericCode = tag + "B", NameEn = "Ibuprofen " + tag }
            }
        });

        // hasProducts false excludes A, which has a product, leaving B as the single item on a
        // page of limit 1.
        var listed = await Api.GetV1GenericsAsync(page: 1, limit: 1, search: tag, hasProducts: false);
        var found = await Api.PostGenericsSearchAsync(new { Query = "paracetamol " + tag, Limit = 5 });
        var health = await Api.GetGenericsHealthAsync();

        Assert.Equal(new[] { tag + "B" }, Codes(listed, "generic_code"));
        Assert.Equal(new[] { tag + "A" }, Codes(found, "generic_code"));
        Assert.True((int)health["total_count"]! >= 2);
    }

    [Fact]
    public async Task Generic_is_created_updated_read_and_deleted_by_code_with_force_when_it_has_products()
    {
        var code = Code("GEN");
        await Api.PostV1GenericsAsync(new { GenericCode = code, NameEn = "Old", Products = new[] { "p1" } });

        await Api.PutGenericsCodeAsync(code, new { NameEn = "New" });
        var read = await Api.GetGenericsCodeAsync(code);
        // As with brands, a generic with products needs force to be deleted.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => Api.DeleteGenericsCodeAsync(code));
        await Api.DeleteGenericsCodeAsync(code, force: true);

        Assert.Equal("New", (string)read["name_en"]!);
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => Api.GetGenericsCodeAsync(code));
    }

    [Fact]
    public async Task Routes_without_the_code_segment_update_read_and_delete_each_resource()
    {
        // Runs one lifecycle against the v1 routes that take the code without a code segment, with
        // the resource's calls passed as delegates so all three resources share it; the create
        // body is a dictionary keyed by the snake_case field name, so one helper can supply
        // whichever code field a resource needs.
        async Task Check(string field, Func<object, Task<JObject>> create, Func<string, object, Task<JObject>> put,
            Func<string, Task<JObject>> get, Func<string, Task<JObject>> delete)
        {
            var code = Code("v1");
            await create(new Dictionary<string, string> { [field] = code, ["name_en"] = "Old" });
            var updated = await put(code, new { NameEn = "New" });
            var read = await get(code);
            await delete(code);

            Assert.Equal("New", (string)updated["name_en"]!);
            Assert.Equal(code, (string)read[field]!);
            // Once deleted, the read by code maps the missing record to CalrezoNotFoundException.
            await Assert.ThrowsAsync<CalrezoNotFoundException>(() => get(code));
        }

        await Check("brand_code", b => Api.PostV1BrandsAsync(b), (c, b) => Api.PutV1BrandsAsync(c, b),
            c => Api.GetV1Brands2Async(c), c => Api.DeleteV1BrandsAsync(c));
        await Check("category_code", b => Api.PostV1CategoriesAsync(b), (c, b) => Api.PutV1CategoriesAsync(c, b),
            c => Api.GetV1Categories2Async(c), c => Api.DeleteV1CategoriesAsync(c));
        await Check("generic_code", b => Api.PostV1GenericsAsync(b), (c, b) => Api.PutV1GenericsAsync(c, b),
            c => Api.GetV1Generics2Async(c), c => Api.DeleteV1GenericsAsync(c));
    }

    [Fact]
    public async Task Products_stored_with_a_brand_category_or_generic_are_attached_to_it()
    {
        var (brand, category, generic, ivId) = (Code("brand"), Code("cat"), Code("GEN"), Code("iv"));
        await Api.PostV1BrandsAsync(new { BrandCode = brand, NameEn = "Acme" });
        await Api.PostV1CategoriesAsync(new { CategoryCode = category, NameEn = "Pain relief" });
        await Api.PostV1GenericsAsync(new { GenericCode = generic, NameEn = "Paracetamol" });

        // BrandId and CategoryId are given the codes, not server ids, and Generics lists generic
        // codes; the asserts below expect the product to be attached to all three.
        await Api.PostV1ProductsAsync(new { IvId = ivId, NameEn = "Tablets", BrandId = brand, CategoryId = category, Generics = new[] { generic } });

        Assert.Equal(new[] { brand }, Codes(await Api.GetV1BrandsAsync(search: brand, hasProducts: true)));
        Assert.Equal(new[] { ivId }, (await Api.GetCategoriesCodeAsync(category))["products"]!.Values<string>());
        Assert.Equal(1, (int)(await Api.GetGenericsCodeAsync(generic))["product_count"]!);
        // The attached product makes the brand refuse a delete without force.
        await Assert.ThrowsAsync<CalrezoConflictException>(() => Api.DeleteBrandsCodeAsync(brand));
    }

    [Fact]
    public void Generic_names_may_carry_chemical_numbers_but_not_a_strength()
    {
        // GenericRequest.Create validates locally: digits that are part of a chemical name pass,
        // while a trailing number such as "Paracetamol 500" is refused as a strength with a
        // DataAnnotations ValidationException.
        Assert.Equal("5-Fluorouracil", GenericRequest.Create(Code("GEN"), "5-Fluorouracil").NameEn);
        Assert.Equal("Vitamin B12", GenericRequest.Create(Code("GEN"), "Vitamin B12").NameEn);
        Assert.Throws<ValidationException>(() => GenericRequest.Create(Code("GEN"), "Paracetamol 500"));
    }
}
