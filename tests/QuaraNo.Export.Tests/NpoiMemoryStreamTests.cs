/*
 * Writes an xlsx workbook into an NpoiMemoryStream, rewinds it so reading starts at the beginning,
 * and reads it back through ExcelFile.CreateWorkbook, checking the cell value and that the xlsx
 * file type is detected from the stream without any filename.
 */
using NPOI.XSSF.UserModel;
using QuaraNo.Common.Mimetypes;
using QuaraNo.IO.Excel;
using Xunit;

namespace QuaraNo.Export.Tests;

public class NpoiMemoryStreamTests
{
    [Fact]
    public void WorkbookWrittenToStream_ReadsBack()
    {
        var workbook = new XSSFWorkbook();
        workbook.CreateSheet("Data").CreateRow(0).CreateCell(0).SetCellValue("kept");
        var stream = new NpoiMemoryStream(false);
        workbook.Write(stream);

        stream.Position = 0;
        var file = new ExcelFile();
        var read = file.CreateWorkbook(stream);
        Assert.Equal("kept", read.GetSheet("Data").GetRow(0).GetCell(0).StringCellValue);
        Assert.Same(Application.MSExcel2007, file.FileType);
    }
}
