/*
 * Writes a list of objects to a temporary xlsx file: one header row from the type's public
 * properties, then one row per item. ExportToExcel collects the properties and their type codes
 * once, on the first item, and passes each value to FillCell, which chooses how to write it from
 * that type code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using QuaraNo.Common;
using QuaraNo.Orm;

namespace QuaraNo.IO.Export
{
    public static class ExcelListExtensions
    {

        /// <summary>
        /// Poor mans implementation of the exporter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static FileInfo ExportToExcel<T>(this List<T> list) where T : class
        {
            // An empty list yields null rather than a file.
            if (list.IsEmpty()) return null;

            // The temp file gets a random name with no .xlsx extension, and nothing here deletes
            // it.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var wb = new XSSFWorkbook();
            var sheet = wb.CreateSheet($"Export {DateTime.Now.ToTimestamp()}");


            Dictionary<PropertyInfo, TypeCode> fields = null;

            var rowcount = 0;
            foreach (var item in list)
            {
                var row = sheet.CreateRow(rowcount++);
                var colcount = 0;
                // The header goes into the row created for the first item, then a fresh row is
                // made for that item's values, so item n lands in row n+1.
                if (fields == null)
                {
                    fields = new Dictionary<PropertyInfo, TypeCode>();
                    // Properties marked IgnoreDataMember are left out, and the same dictionary
                    // drives both the header and the data columns.
                    foreach (var field in typeof(T).GetProperties().Where((p) => p.GetCustomAttribute<IgnoreDataMemberAttribute>() == null))

                    {
                        fields.Add(field, Type.GetTypeCode(field.PropertyType.NormalizeFieldType()));
                        var displayName = field.GetCustomAttribute<DisplayNameAttribute>();
                        // Header text is the DisplayName attribute when present, otherwise the
                        // property name.
                        row.CreateCell(colcount++).SetCellValue(displayName?.DisplayName ?? field.Name);
                    }

                    row = sheet.CreateRow(rowcount++);
                    colcount = 0;
                }

                foreach (var fieldkey in fields)
                {
                    var cell = row.CreateCell(colcount++);
                    // The type code comes from the declared property type, not the runtime value,
                    // and it decides how the value is written.
                    wb.FillCell(cell, fieldkey.Key, fieldkey.Value, fieldkey.Key.GetValue(item));
                }
            }

            using (FileStream stream = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
            {
                wb.Write(stream);
            }

            // Refresh updates the FileInfo so Exists and Length reflect the file just written.
            file.Refresh();
            return file;
        }

        /// <summary>
        /// Fill the cell with the value based on the given typecode
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="cell"></param>
        /// <param name="property"></param>
        /// <param name="typecode"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ICell FillCell(this IWorkbook workbook, ICell cell, PropertyInfo property, TypeCode typecode, object value)
        {
            // A null value leaves the cell as created, with no value set.
            if (value == null) return cell;

            switch (typecode)
            {
                case TypeCode.Boolean:
                    cell.SetCellValue((bool)value);
                    break;

                case TypeCode.DateTime:
                    cell.SetCellValue((DateTime)value);
                    // Each DateTime cell gets a newly created style with a dd-MM-yyyy format, so
                    // the time of day is not shown.
                    cell.CellStyle = workbook.CreateCellStyle();
                    cell.CellStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd-MM-yyyy");
                    break;

                // Values whose type code is Object, Empty or DBNull are written as an empty
                // string, not their content.
                case TypeCode.Empty:
                case TypeCode.Object:
                case TypeCode.DBNull:
                    cell.SetCellValue(string.Empty);
                    break;

                case TypeCode.Char:
                case TypeCode.String:
                    cell.SetCellValue(value.ToString());
                    break;

                // All remaining codes, numeric ones included, are converted with To<double> and
                // stored as numbers.
                default:
                    cell.SetCellValue(value.To<double>());
                    break;
            }

            return cell;
        }
    }
}
