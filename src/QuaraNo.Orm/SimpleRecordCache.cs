using System.Collections.Generic;

namespace QuaraNo.Orm;

/// <summary>A record of values in the order of its fields, filled anew for each row read</summary>
public class SimpleRecordCache
{
    protected object[] _values;

    public SimpleRecordCache(List<iMetaDataField> fields)
    {
        Fields = fields;
        // Until the first Fill every value is null.
        _values = new object[fields.Count];
    }

    public virtual List<iMetaDataField> Fields { get; }

    public virtual int RecordNr { get; set; }

    /// <summary>Sets the record's values, in field order</summary>
    public virtual void Fill(object[] values)
    {
        // The array is kept, not copied, and must hold one value per field in field order.
        _values = values;
    }

    public virtual object this[int index]
    {
        get { return _values[index]; }
    }

    public virtual object this[string name]
    {
        // An unknown name gives index -1 and throws; with duplicate names the first one wins.
        get { return _values[Fields.FindIndex(f => f.Name == name)]; }
    }
}
