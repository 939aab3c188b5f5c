namespace QuaraNo.Common.Mimetypes;

/// <summary>A mime type and its file extension</summary>
public class FileType
{
    /// <summary>
    /// The extension is kept without a leading dot, as in "xlsx".
    /// </summary>
    public FileType(string mimeType, string extension)
    {
        MimeType = mimeType;
        Extension = extension;
    }

    public virtual string MimeType { get; }

    public virtual string Extension { get; }
}
