using System;

namespace QuaraNo.Orm;

/// <summary>A field's name and type</summary>
public interface iMetaDataField
{
    /// <summary>
    /// The name the string indexer of SimpleRecordCache looks up.
    /// </summary>
    string Name { get; }

    Type Type { get; }
}
