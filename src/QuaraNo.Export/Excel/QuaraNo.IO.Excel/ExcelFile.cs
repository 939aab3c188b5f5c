/*
 * Reads a spreadsheet file row by row as a collection of records, with one selected sheet as the
 * cursor's source. Every operation reopens the file through CreateWorkbook, which also records in
 * FileType whether the loaded workbook is the xlsx (XSSF) format or the older one. Sheets and
 * UseSheet set the sheet index held in _sheet, and Count and GetEnumerator then read that sheet.
 * The private enumerator loads its own workbook once, walks row indexes from 0 to LastRowNum, and
 * turns each row into a record whose fields are named by column position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaraNo.Common;
using QuaraNo.Common.FileSystem;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Orm;


namespace QuaraNo.IO.Excel;


/// <summary>Create a worksheet from the first sheet is xlsx file. Use UseSheet() to select another sheet within the mean time also usable as a database cursor</summary>
public class ExcelFile : FileCollectionBase, iWillowDataCollectionCount
{
    /// <summary>
    /// Zero-based index of the sheet that Count and GetEnumerator read; it is not checked here
    /// against the number of sheets.
    /// </summary>
    protected int _sheet = 0;

    public ExcelFile() : this(Application.MSExcel)
    {
    }

    public ExcelFile(FileType filetype) : base(filetype)
    {
    }


    public virtual List<string> Sheets()
    {
        // Opens the file anew and lists sheet names in workbook order, so a name's position in the
        // list is the index that UseSheet(string) stores.
        IWorkbook workbook = CreateWorkbook();
        List<string> sheets = new List<string>();
        for (int i = 0; i < workbook.NumberOfSheets; i++)
        {
            sheets.Add(workbook.GetSheetName(i));
        }

        return sheets;

    }

    public virtual IWorkbook CreateWorkbook()
    {
        FileInfo raw = new FileInfo(Filename);
        if (!raw.Exists)
        {
            throw new FileNotFoundException(raw.FullName);
        }

        // The stream is disposed when this block returns, after the workbook has been built from
        // it.
        using (FileStream f = new FileStream(raw.FullName, FileMode.Open, FileAccess.Read))
        {
            return CreateWorkbook(f);
        }
    }

    public virtual IWorkbook CreateWorkbook(FileInfo file)
    {
        using (var f = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
        {
            return CreateWorkbook(f);
        }
    }

    public virtual IWorkbook CreateWorkbook(Stream stream)
    {
        var workbook = WorkbookFactory.Create(stream);

        // Besides building the workbook, this sets FileType as a side effect: an XSSFWorkbook
        // marks MSExcel2007, and any other kind marks MSExcel.
        if (workbook is XSSFWorkbook)
        {
            FileType = Application.MSExcel2007;
            return workbook;
        }

        FileType = Application.MSExcel;
        return workbook;

    }

    // Selecting another sheet to look at
    public virtual void UseSheet(int index)
    {
        _sheet = index;
    }

    // Selecting another sheet
    public virtual void UseSheet(string name)
    {
        // Names are matched by exact, case-sensitive comparison; if no sheet matches, _sheet keeps
        // its previous value and no error is raised.
        List<string> sheets = Sheets();
        for (int i = 0; i < sheets.Count; i++)
        {
            if (sheets[i] == name)
            {
                _sheet = i;
                return;
            }
        }
    }

    public override int Count
    {
        // LastRowNum is the zero-based index of the last row, so a sheet whose last row is index 9
        // gives 10, counting empty rows in between; the workbook is reloaded from disk on every
        // read.
        get { return CreateWorkbook().GetSheetAt(_sheet).LastRowNum + 1; }
    }

    public override IEnumerator GetEnumerator()
    {
        // The enumerator is bound to the sheet selected now, so a later UseSheet call does not
        // change an enumeration already started.
        return new ExcelCollectionEnumerator(this, _sheet);
    }


    private class ExcelCollectionEnumerator : IEnumerator, IDisposable
    {
        private IWorkbook workbook;
        private ISheet worksheet;
        private int _position = -1;

        /// <summary>
        /// Widest row seen so far in this enumeration; it starts at -1 so the first row sets it,
        /// and narrower later rows are padded up to it.
        /// </summary>
        private int minimumColumns = -1;
        /// <summary>
        /// One record instance is returned for every row; it is rebuilt only when a row has more
        /// values than its field list.
        /// </summary>
        private SimpleRecordCache _record;
        private  string _fieldPrefix;

        public ExcelCollectionEnumerator(ExcelFile excelFile, int sheetIndex)
        {
            workbook = excelFile.CreateWorkbook();
            worksheet = workbook.GetSheetAt(sheetIndex);
        }


        ~ExcelCollectionEnumerator()
        {
            Close();
        }

        public void Close()
        {
            // Only the workbook reference is dropped; worksheet stays referenced, so MoveNext and
            // Current keep working after Close.
            workbook = null;
        }

        public virtual bool MoveNext()
        {
            _position++;
            // Advances first, then checks, so rows 0 through LastRowNum are visited and Current is
            // meaningful only after MoveNext has returned true.
            return (worksheet.LastRowNum >= _position);
        }

        public virtual void Reset()
        {
            _position = -1;
            Close();
        }

        public void Dispose()
        {
            Close();
        }

        public virtual object Current
        {
            get
            {
                IRow row = worksheet.GetRow(_position);


                // GetRow gives null for a row with no stored cells, and Current then yields null
                // instead of a record, so callers must expect null items.
                if (row == null) return null; //skip empty line;
                var list = new List<object>();
                foreach (var cell in row.Cells)
                {

                    // Row.Cells holds only cells that exist, so gaps are filled with nulls to keep
                    // each value at its column index: cells at columns 0 and 3 give [a, null,
                    // null, b].
                    while (cell.ColumnIndex > list.Count)
                    {
                        list.Add(null);
                    }

                    switch (cell.CellType)
                    {
                        case CellType.Blank:
                            list.Add(null);
                            break;

                        case CellType.String:
                        {
                            list.Add(cell.StringCellValue);
                            break;
                        }

                        case CellType.Boolean:
                        {
                            list.Add(cell.BooleanCellValue);
                            break;
                        }

                        case CellType.Numeric:
                        {
                            if (DateUtil.IsCellDateFormatted(cell))
                            {
                                list.Add(cell.DateCellValue);
                                break;
                            }

                            list.Add(cell.NumericCellValue);
                            break;
                        }

                        case CellType.Formula:
                            // Formulas are read through their cached result; a cached Error adds
                            // nothing, and the padding loop before the next cell fills that
                            // position with null.
                            switch (cell.CachedFormulaResultType)
                            {
                                case CellType.Blank:
                                {
                                    list.Add(null);
                                    break;
                                }
                                case CellType.String:
                                {
                                    list.Add(cell.StringCellValue);
                                    break;
                                }
                                case CellType.Boolean:
                                {
                                    list.Add(cell.BooleanCellValue);
                                    break;
                                }
                                case CellType.Numeric:
                                {
                                    if (DateUtil.IsCellDateFormatted(cell))
                                    {
                                        list.Add(cell.DateCellValue);
                                        break;
                                    }

                                    list.Add(cell.NumericCellValue);
                                    break;
                                }
                               
                            }

                            break;

                        default:
                            // Remaining cell types, such as Error, are stored as their text form.
                            list.Add(cell.ToString());
                            break;
                    }
                }

                if (minimumColumns < list.Count)
                {
                    minimumColumns = list.Count;
                }
                // A first row of 3 values gives fields col_0..col_2; a later row reaching column 4
                // rebuilds them as col_0..col_4. With _fieldPrefix null or empty the prefix is
                // col_.
                if (_record == null || _record.Fields.Count < list.Count )
                {

                    var fields = new List<iMetaDataField>();
                    for (var ii = 0; ii < list.Count; ii++)
                    {
                        fields.Add(new MetaDataField (string.Format("{0}{1}" , string.IsNullOrEmpty(_fieldPrefix)  ? "col_":_fieldPrefix , ii), typeof(object)) );
                    }

                    _record = new SimpleRecordCache(fields);
                }

                // A 2-value row read after a 5-value row is filled out with trailing nulls to 5
                // values, so it matches the record's fields.
                if (minimumColumns > 0)
                {
                    while (list.Count < minimumColumns)
                    {
                        list.Add(null);
                    }
                }
                _record.Fill(list.ToArray());
                // RecordNr is the zero-based sheet row index, which also counts rows skipped as
                // empty.
                _record.RecordNr = _position;

                return _record;
            }
        }
    }
}
