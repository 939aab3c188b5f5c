using System.Collections;

namespace QuaraNo.Orm;

/// <summary>An enumerable data collection that tells its count</summary>
public interface iWillowDataCollectionCount : IEnumerable
{
    /// <summary>
    /// Item count reported alongside the non-generic enumeration.
    /// </summary>
    int Count { get; }
}
