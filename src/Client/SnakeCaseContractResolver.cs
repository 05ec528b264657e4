/*
 * A Newtonsoft contract resolver that names JSON members in snake case and lets deserialization
 * fill properties that have no public setter.
 */
using System.Reflection;
using BridaRio.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BridaRio.Client;

internal  sealed class SnakeCaseContractResolver : DefaultContractResolver
{
    public SnakeCaseContractResolver() => NamingStrategy = new Serialization.SnakeCaseNamingStrategy();

    /// <summary>
    /// Response models with private setters or get-only properties are filled only during
    /// deserialization: through the private setter, else through the backing field.
    /// </summary>
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        // Writable members and anything that is not a property are returned as the base resolver
        // built them.
        if (property.Writable || member is not PropertyInfo info)
            return property;

        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        // Looks first for the auto-property backing field, then for an underscore camel-case
        // field, e.g. Name maps to _name.
        var field = info.DeclaringType!.GetField($"<{info.Name}>k__BackingField", flags)
            ?? info.DeclaringType.GetField("_" + char.ToLowerInvariant(info.Name[0]) + info.Name.Substring(1), flags);
        // A private setter is preferred; only without one is the value written straight to the
        // field.
        if (info.GetSetMethod(true) != null)
            property.Writable = true;
        else if (field != null)
        {
            // The field's type is used for conversion, since it can differ from the property's
            // declared type.
            property.PropertyType = field.FieldType;
            property.ValueProvider = new ReflectionValueProvider(field);
            property.Writable = true;
        }
        return property;
    }
}
