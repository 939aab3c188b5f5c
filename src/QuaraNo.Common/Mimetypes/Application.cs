/*
 * Holds the two Excel file types as shared single instances, so tests can compare them by
 * reference.
 */
namespace QuaraNo.Common.Mimetypes;

/// <summary>The application/* file types</summary>
public static class Application
{
    public static FileType MSExcel { get; } = new FileType("application/vnd.ms-excel", "xls");

    public static FileType MSExcel2007 { get; } = new FileType("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx");
}
