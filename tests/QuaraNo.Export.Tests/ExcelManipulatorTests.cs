/*
 * Exercises ExcelManipulator end to end: creating a workbook and sheets, writing values of several
 * types, overwriting a formula cell, renaming and protecting sheets, saving, then reopening the
 * file as a template and reading cells back converted to the requested type. Further tests bold
 * chosen cells and rows of an exported sheet, and expect FixKnownIssuesAndRecalculate to turn a
 * font family value of 0 into Roman. Load reopens each saved file through a separate ExcelFile, so
 * results are checked apart from the manipulator that wrote them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaraNo.IO.Excel;
using QuaraNo.IO.Export;
using Xunit;

namespace QuaraNo.Export.Tests;

public class ExcelManipulatorTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private static IWorkbook Load(string filename)
    {
        return new ExcelFile { Filename = filename }.CreateWorkbook();
    }

    [Fact]
    public void CreateFillSaveAndOpen()
    {
        var excel = new ExcelManipulator();
        // Before Create or a template load, operations throw a plain Exception with this message.
        Assert.Equal("No workbook loaded or created", Assert.Throws<Exception>(() => excel.CreateSheet("Data")).Message);

        excel.Create();
        var sheet = excel.CreateSheet("Data");
        // A second sheet with the same name is rejected.
        Assert.Equal("Worksheet already exists", Assert.Throws<Exception>(() => excel.CreateSheet("Data")).Message);

        // SetCellValue takes the column before the row, while ReadCell and GetCell take the row
        // first, so these six values fill columns 0 to 5 of row 0.
        excel.SetCellValue(sheet, 0, 0, "text");
        excel.SetCellValue(sheet, 1, 0, 42);
        excel.SetCellValue(sheet, 2, 0, 1.25m);
        excel.SetCellValue(sheet, 3, 0, true);
        excel.SetCellValue(sheet, 4, 0, new DateTime(2026, 12, 10));
        excel.SetCellValue(sheet, 5, 0, null);
        // A formula cell at column 6 lets the test check that writing a string over it leaves a
        // plain string cell after reopening.
        sheet.GetRow(0).CreateCell(6).SetCellFormula("1+1");
        // The sheet can also be addressed by name, here still Data before the rename.
        excel.SetCellValue("Data", 6, 0, "overwritten");
        excel.RenameSheet(sheet, "Renamed");
        // After the rename only the new name can be protected; the old name throws.
        excel.ProtectSheets(null, new List<string> { "Renamed" }, "secret");
        Assert.StartsWith("None existing sheet", Assert.Throws<Exception>(() => excel.ProtectSheets(null, new List<string> { "Data" }, "secret")).Message);
        var filename = Path.Combine(_folder, "out.xlsx");
        excel.SaveAs(filename);

        // Passing a filename opens the saved workbook as a template.
        var template = new ExcelManipulator(filename);
        Assert.Equal("text", template.ReadCell<string>("Renamed", 0, 0));
        Assert.Equal(42, template.ReadCell<int>("Renamed", 0, 1));
        Assert.Equal(1.25m, template.ReadCell<decimal?>("Renamed", 0, 2));
        Assert.True(template.ReadCell<bool>("Renamed", 0, 3));
        Assert.Equal(new DateTime(2026, 12, 10), template.ReadCell<DateTime>("Renamed", 0, 4));
        Assert.Equal("dd-MM-yyyy", template.GetCell("Renamed", 0, 4).CellStyle.GetDataFormatString());
        Assert.Equal(CellType.String, template.GetCell("Renamed", 0, 6).CellType);
        Assert.Equal("overwritten", template.ReadCell<string>("Renamed", 0, 6));
        // Row 5 was never written, so its cell reads as 0.
        Assert.Equal(0, template.ReadCell<int>("Renamed", 5, 0));

        // a blank cell reads as default(T)
        Assert.Equal(0, template.ReadCell<int>("Renamed", 0, 5));
        Assert.False(template.ReadCell<bool>("Renamed", 0, 5));
        Assert.Null(template.ReadCell<decimal?>("Renamed", 0, 5));

        // The protection set before saving is still present in the reopened file.
        Assert.True(Load(filename).GetSheet("Renamed").Protect);
    }

    [Fact]
    public void Bold_OnlyTheGivenCellsAndRow()
    {
        var filename = Path.Combine(_folder, "export.xlsx");
        // The export is moved into the test folder so Dispose removes it.
        Item.List().ExportToExcel().MoveTo(filename);
        var excel = new ExcelManipulator(filename);
        // The sheet name is read from the exported file, since the export chooses it.
        var sheet = excel.GetSheet(Load(filename).GetSheetName(0));
        excel.SetCellHighlight(sheet, 1, 4);
        excel.SetRowCellsBold(sheet, 0);
        excel.SetRowBold(sheet, 2);
        excel.SaveAs(filename);

        var workbook = Load(filename);
        var saved = workbook.GetSheetAt(0);
        var highlighted = saved.GetRow(1).GetCell(4).CellStyle;
        Assert.True(highlighted.GetFont(workbook).IsBold);
        // Highlighting makes the cell bold while keeping its date format.
        Assert.Equal("dd-MM-yyyy", highlighted.GetDataFormatString());
        Assert.True(saved.GetRow(0).GetCell(0).CellStyle.GetFont(workbook).IsBold);
        Assert.True(saved.GetRow(0).GetCell(4).CellStyle.GetFont(workbook).IsBold);
        // SetRowBold sets the row's style, whereas SetRowCellsBold styles each cell of the row.
        Assert.True(saved.GetRow(2).RowStyle.GetFont(workbook).IsBold);
        Assert.False(saved.GetRow(1).GetCell(0).CellStyle.GetFont(workbook).IsBold);
        // The workbook's first font stays unbolded, so bolding uses a separate font rather than
        // changing that one.
        Assert.False(workbook.GetFontAt(0).IsBold);
    }

    [Fact]
    public void FixKnownIssuesAndRecalculate_SetsFamilyZeroToRoman()
    {
        Assert.Equal("Workbook not loaded", Assert.Throws<Exception>(() => new ExcelManipulator().FixKnownIssuesAndRecalculate()).Message);

        var workbook = new XSSFWorkbook();
        workbook.CreateSheet("Data").CreateRow(0).CreateCell(0).SetCellValue("x");
        var font = workbook.CreateFont();
        ((XSSFFont)font).GetCTFont().AddNewFamily().val = 0;
        var filename = Path.Combine(_folder, "fonts.xlsx");
        using (var stream = File.Create(filename))
        {
            workbook.Write(stream);
        }

        var excel = new ExcelManipulator(filename);
        excel.FixKnownIssuesAndRecalculate();
        excel.SaveAs(filename);

        // The font is found again by its index after saving and must now have the Roman family.
        Assert.Equal(FontFamily.ROMAN.Value, ((XSSFFont)Load(filename).GetFontAt(font.Index)).Family);
    }
}
