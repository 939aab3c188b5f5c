using System.Collections;
using QuaraNo.Common.Mimetypes;

namespace QuaraNo.Common.FileSystem;

/// <summary>A file of a given type read as a collection of records</summary>
public abstract class FileCollectionBase : IEnumerable
{
    /// <summary>
    /// Subclasses pass the file type they read; the setter can replace it later.
    /// </summary>
    protected FileCollectionBase(FileType filetype)
    {
        FileType = filetype;
    }

    /// <summary>Path of the file to read</summary>
    public virtual string Filename { get; set; }

    public virtual FileType FileType { get; set; }

    public abstract int Count { get; }

    /// <summary>
    /// Yields the records; their type is up to the subclass.
    /// </summary>
    public abstract IEnumerator GetEnumerator();
}
