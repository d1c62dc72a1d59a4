using System;
using System.Reflection;

/// <summary>
/// Stands in for Unity's inspector and scene files: sets a component's serialized fields
/// ([SerializeField] private ones included, and [field: SerializeField] auto-properties) by name.
/// </summary>
public static class Inspector
{
    public static T Set<T>(this T target, string field, object value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, flags) ?? type.GetField("<" + field + ">k__BackingField", flags);
            if (info != null)
            {
                info.SetValue(target, value);
                return target;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
