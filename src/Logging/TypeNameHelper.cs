using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BridaRio.Logging;

/// <summary>
/// Builds readable generic names, for example Dictionary&lt;String, List&lt;Int32&gt;&gt; instead
/// of Dictionary`2. Results are cached for each closed type.
/// </summary>
internal static class TypeNameHelper
{
    private static readonly ConcurrentDictionary<Type, string> TypeNameCache = new();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string GetTypeDisplayName(Type type)
    {
        // Recursing into GetTypeDisplayName from inside the factory is allowed, because GetOrAdd
        // does not hold a lock while the factory runs. Concurrent callers may compute the same
        // name twice.
        return TypeNameCache.GetOrAdd(type, t =>
        {
            if (!t.IsGenericType)
            {
                // Non-generic types use their short name, without namespace or declaring type.
                return t.Name;
            }

            var genericTypeDefinition = t.GetGenericTypeDefinition();
            var name = genericTypeDefinition.Name;

            // The arity suffix, such as "`2", is removed from the definition name.
            var backtickIndex = name.IndexOf('`');
            if (backtickIndex >= 0)
            {
                name = name.Substring(0, backtickIndex);
            }

            var arguments = string.Join(", ", t.GetGenericArguments().Select(GetTypeDisplayName));

            return $"{name}<{arguments}>";
        });
    }
}
