// Stand-in for the Jet 4.0 / ACE 12.0 OLE DB providers, which are Windows components. It is
// compiled into Brinonor only where it is not built on Windows, and declares the few
// System.Data.OleDb members that CommonVariable uses. "Excel 8.0" / "Excel 12.0" sources are
// workbooks read and written with NPOI (sheet [Sheet1$], first row as column names, cells as
// text); "text" sources are folders of comma-separated files read with Encoding.Default. It
// carries out only the statements CommonVariable sends:
//   SELECT [top N] * FROM [t] [where …], where … may hold
//     序号 not in (select top M 序号 from [t] [order by 时间])
//   update [Sheet1$] set a=?,… where b=?
// with ? bound by position.
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly string 数据源;
        internal readonly bool 是文本;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            数据源 = builder.TryGetValue("Data Source", out value) ? (string)value : "";
            是文本 = builder.TryGetValue("Extended Properties", out value) && ((string)value).StartsWith("text", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing workbook, or a missing folder for the text driver, throws as the real
        /// provider does.
        /// </summary>
        public void Open()
        {
            if (是文本 ? !Directory.Exists(数据源) : !File.Exists(数据源))
            {
                throw new FileNotFoundException("找不到数据源：" + 数据源, 数据源);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads table t into a DataTable of text columns. For a workbook, sheetRows gets the
        /// sheet row behind each DataTable row, so an update can write back.
        /// </summary>
        internal DataTable 读取(string 表名, out IWorkbook workbook, out List<IRow> sheetRows)
        {
            DataTable table = new DataTable(表名);
            workbook = null;
            sheetRows = new List<IRow>();
            if (是文本)
            {
                string[] lines = File.ReadAllLines(Path.Combine(数据源, 表名), Encoding.Default);
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] fields = lines[i].Split(',');
                    if (i == 0)
                    {
                        foreach (string field in fields)
                        {
                            table.Columns.Add(field);
                        }
                        continue;
                    }
                    DataRow row = table.NewRow();
                    for (int j = 0; j < fields.Length && j < table.Columns.Count; j++)
                    {
                        row[j] = fields[j];
                    }
                    table.Rows.Add(row);
                }
                return table;
            }
            using (FileStream fs = new FileStream(数据源, FileMode.Open, FileAccess.Read))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            ISheet sheet = workbook.GetSheet(表名.TrimEnd('$'));
            if (sheet == null)
            {
                throw new InvalidOperationException("找不到工作表：" + 表名);
            }
            DataFormatter formatter = new DataFormatter();
            IRow header = sheet.GetRow(0);
            for (int j = 0; header != null && j < header.LastCellNum; j++)
            {
                table.Columns.Add(formatter.FormatCellValue(header.GetCell(j)));
            }
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                IRow sheetRow = sheet.GetRow(i);
                if (sheetRow == null)
                {
                    continue;
                }
                DataRow row = table.NewRow();
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    ICell cell = sheetRow.GetCell(j);
                    if (cell != null && cell.CellType != CellType.Blank)
                    {
                        row[j] = formatter.FormatCellValue(cell);
                    }
                }
                table.Rows.Add(row);
                sheetRows.Add(sheetRow);
            }
            return table;
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> 值 = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            值.Add(value);
        }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// update [t] set a=?,… where … : changes the matching rows and saves the workbook.
        /// </summary>
        public int ExecuteNonQuery()
        {
            Match m = Regex.Match(绑定参数(), @"^\s*update\s+\[(?<t>[^\]]+)\]\s+set\s+(?<set>.+?)\s+where\s+(?<w>.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success || connection.是文本)
            {
                throw new NotSupportedException("替身不支持该语句：" + commandText);
            }
            IWorkbook workbook;
            List<IRow> sheetRows;
            DataTable table = connection.读取(m.Groups["t"].Value, out workbook, out sheetRows);
            MatchCollection assignments = Regex.Matches(m.Groups["set"].Value, @"\[?(?<c>[^\s,=\[\]]+)\]?\s*=\s*'(?<v>(?:[^']|'')*)'");
            DataRow[] rows = table.Select(m.Groups["w"].Value);
            foreach (DataRow row in rows)
            {
                IRow sheetRow = sheetRows[table.Rows.IndexOf(row)];
                foreach (Match assignment in assignments)
                {
                    int j = table.Columns.IndexOf(assignment.Groups["c"].Value);
                    if (j < 0)
                    {
                        throw new InvalidOperationException("找不到列：" + assignment.Groups["c"].Value);
                    }
                    (sheetRow.GetCell(j) ?? sheetRow.CreateCell(j)).SetCellValue(assignment.Groups["v"].Value.Replace("''", "'"));
                }
            }
            using (FileStream fs = new FileStream(connection.数据源, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
            return rows.Length;
        }

        /// <summary>
        /// SELECT [top N] * FROM [t] [where …]
        /// </summary>
        internal DataTable 查询()
        {
            Match m = Regex.Match(绑定参数(), @"^\s*select\s+(top\s+(?<n>\d+)\s+)?\*\s+from\s+\[(?<t>[^\]]+)\](\s+where\s+(?<w>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new NotSupportedException("替身不支持该语句：" + commandText);
            }
            IWorkbook workbook;
            List<IRow> sheetRows;
            DataTable table = connection.读取(m.Groups["t"].Value, out workbook, out sheetRows);
            // A "not in (select top M c from [t] [order by d])" is worked out first and replaced by
            // the list of values it returns.
            string where = Regex.Replace(m.Groups["w"].Value, @"\(\s*select\s+top\s+(?<n>\d+)\s+(?<c>\S+)\s+from\s+\[[^\]]+\]\s*(order\s+by\s+(?<d>\S+)\s*)?\)", sub =>
            {
                string[] values = table.Select("", sub.Groups["d"].Value).Take(int.Parse(sub.Groups["n"].Value))
                    .Select(row => "'" + row[sub.Groups["c"].Value].ToString().Replace("'", "''") + "'").ToArray();
                return "(" + (values.Length == 0 ? "NULL" : string.Join(",", values)) + ")";
            }, RegexOptions.IgnoreCase);
            IEnumerable<DataRow> rows = table.Select(where);
            if (m.Groups["n"].Success)
            {
                rows = rows.Take(int.Parse(m.Groups["n"].Value));
            }
            DataTable result = table.Clone();
            foreach (DataRow row in rows)
            {
                result.ImportRow(row);
            }
            return result;
        }

        /// <summary>
        /// Puts the parameters, in order, in place of each ? outside quotes, as text literals.
        /// </summary>
        private string 绑定参数()
        {
            StringBuilder sql = new StringBuilder();
            bool inQuotes = false;
            int next = 0;
            foreach (char c in commandText)
            {
                if (c == '\'')
                {
                    inQuotes = !inQuotes;
                }
                if (c == '?' && !inQuotes)
                {
                    if (next >= Parameters.值.Count)
                    {
                        throw new InvalidOperationException("参数个数少于语句中的 ?");
                    }
                    sql.Append("'" + Convert.ToString(Parameters.值[next++]).Replace("'", "''") + "'");
                }
                else
                {
                    sql.Append(c);
                }
            }
            return sql.ToString();
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; private set; }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table");
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable result = SelectCommand.查询();
            result.TableName = srcTable;
            dataSet.Tables.Add(result);
            return result.Rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
