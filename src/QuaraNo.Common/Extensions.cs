using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace QuaraNo.Common;

/// <summary>Extension methods shared by the product's libraries</summary>
public static class Extensions
{
    /// <summary>True when the enumerable is null or holds no items</summary>
    public static bool IsEmpty(this IEnumerable list)
    {
        // Cast works on a non-generic IEnumerable, and Any stops at the first item.
        return list == null || !list.Cast<object>().Any();
    }

    /// <summary>A compact, sortable timestamp (yyyyMMddHHmmss), also usable in file and sheet names</summary>
    public static string ToTimestamp(this DateTime date)
    {
        // Invariant culture keeps the digits fixed; 9 Dec 1906 14:05:00 gives 19061209140500.
        return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
    }

    /// <summary>The underlying type of a Nullable, any other type as it is</summary>
    public static Type NormalizeFieldType(this Type type)
    {
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    /// <summary>Converts the value to T through ConvertValue.ConvertTo</summary>
    public static T To<T>(this object value)
    {
        // A null value cast to a non-nullable value type T throws; use a nullable T to get null
        // back.
        return (T)ConvertValue.ConvertTo(typeof(T), value);
    }
}
