// Stand-in for the game's Excel reader plug-in (global ExcelReader): hands on to the ExcelDataReader package.
// One DataTable per worksheet, named after it; the first row gives the column names; every cell is a string (an empty one DBNull).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

public static class ExcelReader
{
    // Old .xls workbooks need the legacy code pages; .xlsx does not.
    static ExcelReader() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

    /// <summary>Reads a workbook (.xlsx or .xls).</summary>
    public static DataSet GetDataSetFromByteArray(byte[] data, string name)
    {
        var dataSet = new DataSet(string.IsNullOrEmpty(name) ? "NewDataSet" : name);
        using (var stream = new MemoryStream(data))
        using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
        {
            do
            {
                var table = new DataTable(reader.Name);
                bool header = true;
                while (reader.Read())
                {
                    if (header)
                    {
                        header = false;
                        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string column = Cell(reader.GetValue(i));
                            if (column.Length == 0) column = "Column" + (i + 1);
                            string unique = column;
                            for (int n = 1; !names.Add(unique); n++) unique = column + "_" + n;
                            table.Columns.Add(unique, typeof(string));
                        }
                        continue;
                    }
                    var values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        string cell = i < reader.FieldCount ? Cell(reader.GetValue(i)) : string.Empty;
                        values[i] = cell.Length > 0 ? (object)cell : DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            } while (reader.NextResult());
        }
        return dataSet;
    }

    private static string Cell(object value)
    {
        return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
