using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaraNo.Common;
using NPOI;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace QuaraNo.IO.Excel;

/// <summary>
/// Wraps one workbook and a current sheet. Open or Create must run first; only CreateSheet,
/// GetSheet and FixKnownIssuesAndRecalculate check this with their own message.
/// </summary>
public class ExcelManipulator
{
    protected IWorkbook _workbook = null; // required to preserve styles for lib owned formatted cells
    /// <summary>
    /// Styles keyed by format string, so all date cells share one style instead of adding one style
    /// per cell.
    /// </summary>
    protected virtual Dictionary<string, ICellStyle> _cellStyleFormatCache { get; } = new Dictionary<string, ICellStyle>();
    protected ISheet _sheet = null;
    protected const string _DateFormat = "dd-MM-yyyy";

    public ExcelManipulator()
    {
    }

    /// <summary>
    /// Opens an existing Excel file as the template.
    /// </summary>
    /// <param name="templateFile">Path to the Excel template file.</param>
    public ExcelManipulator(string templateFile)
    {
        Open(templateFile);
    }

    /// <summary>
    /// Opens an existing Excel file as the template.
    /// </summary>
    /// <param name="templateFile">Path to the Excel template file.</param>
    public virtual void Open(string templateFile)
    {
        using (var fileStream = new FileStream(templateFile, FileMode.Open, FileAccess.Read))
        {
            // Only xlsx content is accepted here. The file is fully loaded before the stream
            // closes.
            _workbook = new XSSFWorkbook(fileStream);
        }
    }

    /// <summary>
    /// Creates an empty (in memory) workbook
    /// </summary>
    public virtual void Create()
    {
        _workbook = new XSSFWorkbook();
    }

    public virtual ISheet CreateSheet(string workSheet)
    {
        // Throws when no workbook is loaded or the name is already taken. The new sheet becomes
        // the current sheet.
        var w = _workbook ?? throw new Exception("No workbook loaded or created");

        if (w.GetSheet(workSheet) != null)
        {
            throw new Exception("Worksheet already exists");
        }

        return _sheet = w.CreateSheet(workSheet);
    }

    public virtual ISheet GetSheet(string workSheet)
    {
        var w = _workbook ?? throw new Exception("No workbook loaded or created");

        // Reuses the current sheet on an exact name match. Otherwise the looked-up sheet becomes
        // current; an unknown name sets it to null and returns null.
        if (_sheet != null && _sheet.SheetName == workSheet) return _sheet;

        return _sheet = w.GetSheet(workSheet);
    }

    /// <summary>
    /// Sets the cell value in a given worksheet.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="columnNr">Column number.</param>
    /// <param name="rowNr">Row number.</param>
    /// <param name="value">Value.</param>
    public virtual void SetCellValue(ISheet worksheet, int columnNr, int rowNr, object value)
    {
        // A missing row or cell is created, so any zero-based position can be written. Note the
        // argument order here is column, then row.
        var cell = (worksheet.GetRow(rowNr) ?? worksheet.CreateRow(rowNr))
            .GetCell(columnNr, MissingCellPolicy.CREATE_NULL_AS_BLANK);

        FillCell(_workbook, cell, value);

    }

    /// <summary>
    /// Set a value to a specified cell
    /// </summary>
    /// <param name="worksheet"></param>
    /// <param name="columnNr"></param>
    /// <param name="rowNr"></param>
    /// <param name="value"></param>
    public virtual void SetCellValue(string worksheet, int columnNr, int rowNr, object value)
    {
        SetCellValue(GetSheet(worksheet), columnNr, rowNr, value);
    }

    /// <summary>
    /// Highlights the specified column row / cell.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="columnNr">Column number.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetCellHighlight(ISheet worksheet, int rowNr, int columnNr)
    {
        // Argument order is row, then column. The row must already exist; a missing cell is
        // created blank.
        var c = worksheet.GetRow(rowNr).GetCell(columnNr, MissingCellPolicy.CREATE_NULL_AS_BLANK);

        //style 
        c.CellStyle = CreateBoldStyle(c.CellStyle);
    }

    /// <summary>
    /// Highlights the specified column row / cell.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="columnNr">Column number.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetCellHighlight(string worksheet, int rowNr, int columnNr)
    {
        SetCellHighlight(GetSheet(worksheet), rowNr, columnNr);
    }


    /// <summary>
    /// Highlights the whole row.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetRowBold(ISheet worksheet, int rowNr)
    {
        var row = worksheet.GetRow(rowNr);

        // The row must already exist. Only the row's default style changes; cells keep their own
        // styles.
        row.RowStyle = CreateBoldStyle(row.RowStyle);
    }

    /// <summary>
    /// Highlights the whole row.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetRowBold(string worksheet, int rowNr)
    {
        SetRowBold(GetSheet(worksheet), rowNr);
    }

    /// <summary>
    /// Highlights all the cells of the row.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetRowCellsBold(ISheet worksheet, int rowNr)
    {
        // Only cells that already exist in the row are changed.
        foreach (ICell cell in worksheet.GetRow(rowNr).Cells)
        {
            cell.CellStyle = CreateBoldStyle(cell.CellStyle);
        }
    }

    /// <summary>
    /// Highlights all cell of the row.
    /// </summary>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="rowNr">Row number.</param>
    public virtual void SetRowCellsBold(string worksheet, int rowNr)
    {
        SetRowCellsBold(GetSheet(worksheet), rowNr);
    }

    /// <summary>
    /// Creates a copy of the given style (if any) with a bold copy of its font, leaving the shared style and font as they are.
    /// </summary>
    /// <param name="style">Current style.</param>
    protected virtual ICellStyle CreateBoldStyle(ICellStyle style)
    {
        // Every call adds a new style and a new font to the workbook. Cloning keeps the existing
        // format, borders and fill.
        var bold = _workbook.CreateCellStyle();
        if (style != null) bold.CloneStyleFrom(style);

        var font = _workbook.CreateFont();
        font.CloneStyleFrom(bold.GetFont(_workbook));
        font.IsBold = true;
        bold.SetFont(font);
        return bold;
    }

    /// <summary>
    /// Sets the sheets in protected mode.
    /// </summary>
    /// <param name="file">File.</param>
    /// <param name="sheetNamesToProtect">Sheet names to protect.</param>
    /// <param name="pw">Password.</param>
    public virtual void ProtectSheets(FileInfo file, List<string> sheetNamesToProtect, string pw)
    {
        foreach (var sheetname in sheetNamesToProtect)
        {
            // Throws at the first unknown name, leaving earlier sheets already protected. The last
            // sheet named becomes the current sheet.
            var worksheet = GetSheet(sheetname) ?? throw new Exception("None existing sheet by name " + sheetname);
            worksheet.ProtectSheet(pw);
        }
    }

    /// <summary>
    /// Save the file.
    /// </summary>
    /// <param name="outputFile">File name.</param>
    public virtual void SaveAs(string outputFile)
    {
        if (_workbook is XSSFWorkbook xwb)
        {
            // Values written here do not update cached formula results, so the file is flagged for
            // recalculation when it is opened.
            xwb.SetForceFormulaRecalculation(true);
        }

        using (var outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
        {
            _workbook.Write(outputStream);
        }
    }

    /// <summary>
    /// Fill the specified cell based on the given type and set it's format as appropriate
    /// </summary>
    /// <param name="cell"></param>
    /// <returns></returns>
    protected virtual ICell FillCell(IWorkbook workbook, ICell cell, object value)
    {
        // Null or DBNull clears the cell to blank, even when it held a formula.
        if (value == null || value == DBNull.Value)
        {
            cell.SetCellType(CellType.Blank);
            return cell;
        }

        if (cell.CellType == CellType.Formula)
        {
            // Removes the formula so the cell holds the written value itself.
            cell.SetCellFormula(null); //overruling the cell
        }

        TypeCode typecode = Type.GetTypeCode(value.GetType().NormalizeFieldType());

        switch (typecode)
        {
            // These types write nothing; only the formula removal above has taken effect.
            case TypeCode.Empty:
                break;
            case TypeCode.Object:
                break;
            case TypeCode.DBNull:
                break;

            case TypeCode.Boolean:
                cell.SetCellValue((Boolean)value);
                break;

            case TypeCode.DateTime:
                cell.SetCellValue((DateTime)value);

                //setting the format
                ICellStyle s = null;

                // An existing non-zero data format is kept, so template formatting wins over the
                // default date format. Format 0 is General.
                if (cell.CellStyle != null && cell.CellStyle.DataFormat != 0)
                {
                    // do nothing
                }
                else
                {
                    //fetching the prepared style 
                    if (!_cellStyleFormatCache.TryGetValue(_DateFormat, out s))
                    {
                        s = workbook.CreateCellStyle();
                        s.DataFormat = workbook.CreateDataFormat().GetFormat(_DateFormat);
                        _cellStyleFormatCache.Add(_DateFormat, s);
                    }

                    // Replaces the whole style, including font and borders, with the shared date
                    // style.
                    cell.CellStyle = s;
                }

                break;

            case TypeCode.Char:
            case TypeCode.String:

                cell.SetCellValue(value.ToString());

                break;

            default:

                // All other types, such as integers and decimals, are stored as a double.
                cell.SetCellValue(value.To<double>());

                break;
        }

        return cell;
    }

    public virtual void RenameSheet(ISheet worksheet, string newName)
    {
        _workbook.SetSheetName(_workbook.GetSheetIndex(worksheet), newName);
    }


    public virtual void RenameSheet(string worksheet, string newName)
    {
        RenameSheet(GetSheet(worksheet), newName);
    }

    public virtual ICell GetCell(ISheet worksheet, int rowNr, int colNr)
    {
        var row = worksheet.GetRow(rowNr);
        if (row == null) return null;
        var cells = row.Cells;
        if (cells == null) return null;
        // Returns null for a missing row or cell and creates nothing.
        return cells.FirstOrDefault(c => c.ColumnIndex == colNr);
    }

    public virtual ICell GetCell(string sheetName, int rowNr, int colNr)
    {
        return GetCell(GetSheet(sheetName), rowNr, colNr);
    }

    /// <summary>
    /// Returns the value of a cell casted to a given type.
    /// </summary>
    /// <returns>The cell.</returns>
    /// <param name="worksheet">Worksheet.</param>
    /// <param name="rowNr">Row nr.</param>
    /// <param name="colNr">Col nr.</param>
    /// <typeparam name="T">The type of the value you expect to receive.</typeparam>
    public virtual T ReadCell<T>(ISheet worksheet, int rowNr, int colNr)
    {
        return ReadCell<T>(GetCell(worksheet, rowNr, colNr));
    }

    /// <summary>
    /// Returns the value of a cell casted to a given type.
    /// </summary>
    /// <returns>The cell.</returns>
    /// <param name="sheetName">Sheet name.</param>
    /// <param name="rowNr">Row nr.</param>
    /// <param name="colNr">Col nr.</param>
    /// <typeparam name="T">The type of the value you expect to receive.</typeparam>
    public virtual T ReadCell<T>(string sheetName, int rowNr, int colNr)
    {
        var c = GetCell(sheetName, rowNr, colNr);
        if (c == null)
        {
            return default(T);
        }

        return ReadCell<T>(c);
    }


    /// <summary>
    /// Reads the cell.
    /// </summary>
    /// <returns>The cell.</returns>
    /// <param name="cell">Cell.</param>
    /// <typeparam name="T">The type of the value you expect to receive.</typeparam>
    public virtual T ReadCell<T>(ICell cell)
    {
        if (cell == null) return default(T);

        var result = ReadCell(cell, typeof(T));
        // A blank or unreadable cell gives default(T), so value types read as 0 or false.
        return result == null ? default(T) : (T)result;
    }


    public virtual object ReadCell(ICell cell, Type fieldType)
    {
        if (cell == null) return null;

        var typecode = Type.GetTypeCode(fieldType.NormalizeFieldType());

        // Formula cells are read through their cached result, which is not recalculated here.
        var dataType = cell.CellType != CellType.Formula ? cell.CellType : cell.CachedFormulaResultType;

        switch (dataType)
        {
            case CellType.Unknown:
            case CellType.Blank:
            case CellType.Error:
            case CellType.Formula:
                return null;

            case CellType.Numeric:

                // Asking for DateTime reads any numeric cell as a date, even one without a date
                // format.
                if (DateUtil.IsCellDateFormatted(cell) || typecode == TypeCode.DateTime)
                {
                    return ConvertValue.ConvertTo(fieldType, cell.DateCellValue);
                }
                else
                {
                    // This else probably means its a double (or an integer) 
                    return ConvertValue.ConvertTo(fieldType, cell.NumericCellValue); //double/int
                }

            case CellType.String:
                // this may also be a IRichTextString;
                return ConvertValue.ConvertTo(fieldType, cell.StringCellValue); //string

            case CellType.Boolean:
                return ConvertValue.ConvertTo(fieldType, cell.BooleanCellValue); //bool

            default:
                return null;
        }
    }

    /// <summary>
    /// If the excel contains a reference to Arial it will return an empty value at the NPOI library.
    /// An exception is thrown because of this issue. This method fixes the XSSFWorkBook for you.
    /// </summary>
    public virtual void FixKnownIssuesAndRecalculate()
    {
        // Only XSSF workbooks are changed; other workbook types return without changes.
        if (_workbook == null) throw new Exception("Workbook not loaded");

        // Hack to prevent an exception while reading a cell with Null as Arial as it's reference

        if (_workbook is XSSFWorkbook cellworkbook)
        {
            var sharedtable = cellworkbook.GetSharedStringSource();
            if (!(sharedtable?.Items).IsEmpty())
            {
                foreach (var item in sharedtable.Items)
                {
                    var subs = item?.r;
                    if (subs == null) continue;
                    foreach (var sub in subs)
                    {
                        var font = sub.rPr;
                        // Rich-text runs whose font family value is 0 get the ROMAN family
                        // instead.
                        if (font != null && font.family != null && font.family.val == 0)
                        {
                            font.family.val = FontFamily.ROMAN.Value;
                        }
                    }
                }
            }

            var ctfonts = cellworkbook.GetStylesSource().GetFonts();
            if (ctfonts.IsEmpty()) return;

            foreach (var ctfont in ctfonts)
            {
                // Fonts in the style table get the same replacement for a family value of 0.
                if (ctfont.Family == 0)
                {
                    ctfont.SetFamily(FontFamily.ROMAN);
                }
            }

            cellworkbook.SetForceFormulaRecalculation(true);
        }
    }
}
