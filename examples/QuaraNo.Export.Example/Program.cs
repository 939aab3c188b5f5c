/*
 * Without an argument, exports two Person objects to a new Excel file and prints its path, then
 * lists that file's sheet names and prints each record of its first sheet as its number and its
 * values joined by bars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using QuaraNo.IO.Excel;
using QuaraNo.IO.Export;
using QuaraNo.Orm;

// Prints the sheets of FILE and the records of its first sheet; without FILE it exports a small list first.
var filename = args.Length > 0 ? args[0] : null;
if (filename == null)
{
    var people = new List<Person>
    {
        new Person { Name = "Grace", Born = new DateTime(1906, 12, 9), Password = "hidden" },
        new Person { Name = "Alan", Born = new DateTime(1912, 6, 23), Password = "hidden" },
    };
    // The exported file's full path becomes the file read below.
    filename = people.ExportToExcel().FullName;
    Console.WriteLine(filename);
}

var file = new ExcelFile { Filename = filename };
Console.WriteLine("Sheets: " + string.Join(", ", file.Sheets()));
foreach (SimpleRecordCache record in file)
{
    if (record == null) continue;
    // Values are looked up by field name, so when two fields share a name both columns show the
    // first one's value.
    Console.WriteLine($"{record.RecordNr}: " + string.Join(" | ", record.Fields.Select(f => record[f.Name])));
}

public class Person
{
    [DisplayName("Full name")]
    public string Name { get; set; }

    public DateTime Born { get; set; }

    [IgnoreDataMember]
    public string Password { get; set; }
}
