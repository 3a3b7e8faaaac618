// Stand-in for Spire.XLS (a commercial Excel library that no registry here serves).
// Only the members the service calls; the reading is handed on to ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ExcelDataReader;

namespace Spire.Xls
{
    public enum ExcelVersion
    {
        Version97to2003,
        Version2007,
        Version2010
    }

    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public void LoadFromFile(string fileName, ExcelVersion version)
        {
            Worksheets.Clear();
            using (FileStream stream = File.OpenRead(fileName))
            using (IExcelDataReader reader = version == ExcelVersion.Version97to2003
                ? ExcelReaderFactory.CreateBinaryReader(stream)
                : ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                do
                {
                    List<string[]> rows = new List<string[]>();
                    while (reader.Read())
                    {
                        string[] cells = new string[reader.FieldCount];
                        for (int i = 0; i < cells.Length; i++)
                            cells[i] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                        rows.Add(cells);
                    }
                    Worksheets.Add(new Worksheet(rows));
                } while (reader.NextResult());
            }
        }
    }

    public class Worksheet
    {
        private readonly List<string[]> rows;

        internal Worksheet(List<string[]> rows)
        {
            this.rows = rows;
        }

        // First row as the column names, each later row's cells as strings; trailing empty rows left out.
        public DataTable ExportDataTable()
        {
            DataTable table = new DataTable();
            if (rows.Count == 0)
                return table;
            foreach (string name in rows[0])
                table.Columns.Add(name, typeof(string));
            int last = rows.Count - 1;
            while (last > 0 && Array.TrueForAll(rows[last], string.IsNullOrEmpty))
                last--;
            for (int r = 1; r <= last; r++)
            {
                DataRow row = table.NewRow();
                for (int c = 0; c < table.Columns.Count; c++)
                    row[c] = c < rows[r].Length ? rows[r][c] : "";
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
