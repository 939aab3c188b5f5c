using System;
using System.Globalization;

namespace QuaraNo.Common;

/// <summary>Culture invariant conversion of values between types</summary>
public static class ConvertValue
{
    /// <summary>Converts the value to the given type (for a Nullable its underlying type); null stays null</summary>
    public static object ConvertTo(Type type, object value)
    {
        if (value == null) return null;

        var target = type.NormalizeFieldType();
        // A value already of the target type is returned unchanged; only other values go through
        // ChangeType.
        if (target.IsInstanceOfType(value)) return value;

        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }
}
