/*
 * Exports a two-item list with ExportToExcel and reads the resulting xlsx back with NPOI to check
 * the header and the typed cells. Item has one property of each kind under test: a DisplayName
 * rename, an int, a nullable decimal, a bool, a date and an IgnoreDataMember property that must
 * stay out of the export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaraNo.IO.Export;
using Xunit;

namespace QuaraNo.Export.Tests;

public class Item
{
    [DisplayName("Item name")]
    public string Name { get; set; }

    public int Count { get; set; }

    public decimal? Price { get; set; }

    public bool Active { get; set; }

    public DateTime Date { get; set; }

    [IgnoreDataMember]
    public string Secret { get; set; }

    public static List<Item> List()
    {
        return new List<Item>
        {
            new Item { Name = "first", Count = 3, Price = 1.5m, Active = true, Date = new DateTime(2026, 12, 31), Secret = "x" },
            new Item { Name = "second", Count = 4, Price = null, Active = false, Date = new DateTime(2026, 1, 2) },
        };
    }
}

public class ExcelListExtensionsTests
{
    [Fact]
    public void ExportToExcel_WritesHeaderAndTypedCells()
    {
        var file = Item.List().ExportToExcel();
        try
        {
            using var stream = file.OpenRead();
            var sheet = new XSSFWorkbook(stream).GetSheetAt(0);

            var header = sheet.GetRow(0);
            // Six properties give five header cells because Secret is skipped, and Name's header
            // is its DisplayName.
            Assert.Equal(5, header.LastCellNum);
            Assert.Equal("Item name", header.GetCell(0).StringCellValue);
            Assert.Equal("Date", header.GetCell(4).StringCellValue);

            var row = sheet.GetRow(1);
            Assert.Equal("first", row.GetCell(0).StringCellValue);
            Assert.Equal(3, row.GetCell(1).NumericCellValue);
            Assert.Equal(1.5, row.GetCell(2).NumericCellValue);
            Assert.True(row.GetCell(3).BooleanCellValue);
            Assert.Equal(new DateTime(2026, 12, 31), row.GetCell(4).DateCellValue);
            // The date cell holds a real date value shown with the dd-MM-yyyy format.
            Assert.Equal("dd-MM-yyyy", row.GetCell(4).CellStyle.GetDataFormatString());
            // The second item's null Price becomes a blank cell, not zero.
            Assert.Equal(CellType.Blank, sheet.GetRow(2).GetCell(2).CellType);
            Assert.Equal(2, sheet.LastRowNum);
        }
        finally
        {
            // The exported file is deleted in finally, so a failing assertion leaves no file
            // behind.
            file.Delete();
        }

        // An empty list gives null instead of a file.
        Assert.Null(new List<Item>().ExportToExcel());
    }
}
