/*
 * Pairs a field name with its type, both set by the constructor.
 */
using System;

namespace QuaraNo.Orm;

public class MetaDataField : iMetaDataField
{
    public MetaDataField(string name, Type type)
    {
        Name = name;
        Type = type;
    }

    public virtual string Name { get; }

    public virtual Type Type { get; }
}
