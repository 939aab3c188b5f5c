/*
 * Builds a small workbook in both xls and xlsx formats with NPOI, writes it to a temporary folder
 * and checks what ExcelFile reads back: sheet names, row count, each row as a record, the detected
 * file type, and switching sheets by name and by index. Each test instance gets its own temporary
 * directory, which Dispose deletes with its contents. A second test expects FileNotFoundException
 * when the sheets of a missing file are listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaraNo.Common.Mimetypes;
using QuaraNo.IO.Excel;
using QuaraNo.Orm;
using Xunit;

namespace QuaraNo.Export.Tests;

public class ExcelFileTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    [Theory]
    [InlineData("xlsx")]
    [InlineData("xls")]
    public void ExcelFile_ReadsSheetsAsRecords(string extension)
    {
        IWorkbook workbook = extension == "xls" ? new HSSFWorkbook() : new XSSFWorkbook();
        var first = workbook.CreateSheet("First");
        var header = first.CreateRow(0);
        header.CreateCell(0).SetCellValue("name");
        // Column 1 of the header stays empty, yet every record is expected to have three fields
        // named col_0 to col_2 by position rather than by header text.
        header.CreateCell(2).SetCellValue("ok");
        var row = first.CreateRow(1);
        row.CreateCell(0).SetCellValue("a");
        row.CreateCell(2).SetCellValue(true);
        var last = first.CreateRow(2);
        last.CreateCell(1).SetCellValue(2.5);
        last.CreateCell(2).SetCellErrorValue(FormulaError.DIV0.Code);
        workbook.CreateSheet("Second").CreateRow(0).CreateCell(0).SetCellValue("only");
        var filename = Path.Combine(_folder, "book." + extension);
        using (var stream = File.Create(filename))
        {
            workbook.Write(stream);
        }

        var file = new ExcelFile { Filename = filename };
        Assert.Equal(new List<string> { "First", "Second" }, file.Sheets());
        Assert.Equal(3, file.Count);

        var read = new List<string>();
        foreach (SimpleRecordCache record in file)
        {
            read.Add($"{record.RecordNr}:{record.Fields.Count}:{record["col_0"]}|{record[1]}|{record["col_2"]}");
        }

        // The header row comes back as record 0, an empty cell as an empty value, the boolean as
        // True and the error cell as #DIV/0!.
        Assert.Equal(new List<string> { "0:3:name||ok", "1:3:a||True", "2:3:|2.5|#DIV/0!" }, read);
        Assert.Same(extension == "xls" ? Application.MSExcel : Application.MSExcel2007, file.FileType);

        file.UseSheet("Second");
        // After UseSheet, Count and enumeration follow the chosen sheet.
        Assert.Equal(1, file.Count);
        foreach (SimpleRecordCache record in file)
        {
            Assert.Equal("only", record[0]);
        }

        file.UseSheet(0);
        Assert.Equal(3, file.Count);
    }

    [Fact]
    public void ExcelFile_MissingFile_Throws()
    {
        var file = new ExcelFile { Filename = Path.Combine(_folder, "missing.xlsx") };
        Assert.Throws<FileNotFoundException>(() => file.Sheets());
    }
}
