// Stand-in for SQL Server (see Program.cs): statements run on one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GalraZo.Stubs.SqlServer
{
    /// <summary>
    /// Runs T-SQL on SQLite, one statement batch at a time. What SQL Server does and SQLite doesn't,
    /// for the SQL this project sends: DELETE without FROM, DATEDIFF(dd, ...) and GETDATE() (this
    /// machine's local time), and parameter names matched without regard to case. A parameter that
    /// the statement doesn't use is ignored; one it uses but that has no value is an error, as on
    /// SQL Server. Quoted numbers compare with numeric columns through SQLite's column affinity.
    /// </summary>
    internal sealed class SqliteEngine
    {
        public enum ColumnType { Int, BigInt, Float, Bit, NVarChar, VarBinary }

        public sealed class Parameter
        {
            public string Name;
            public object Value;
            public bool NoValue;
        }

        public sealed class ResultSet
        {
            public readonly List<string> Names = new List<string>();
            public readonly List<ColumnType> Types = new List<ColumnType>();
            public readonly List<object[]> Rows = new List<object[]>();
        }

        public sealed class Outcome
        {
            public readonly List<ResultSet> Sets = new List<ResultSet>();
            public int RecordsAffected;
            public string Error;
            public int ErrorNumber;

            public static Outcome Failed(string message, int number = 50000)
            {
                return new Outcome { Error = message, ErrorNumber = number };
            }
        }

        private static readonly Regex Code = new Regex(@"'(?:[^']|'')*'?|--[^\n]*|/\*[\s\S]*?(?:\*/|$)|[^'\-/]+|[\-/]", RegexOptions.Compiled);
        private static readonly Regex DeleteWithoutFrom = new Regex(@"\bDELETE(\s+)(?!FROM\b)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex DateDiffPart = new Regex(@"\bDATEDIFF(\s*)\(\s*([A-Za-z]+)\s*,", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Variable = new Regex(@"(?<![@\w])@(\w+)", RegexOptions.Compiled);

        private readonly SQLiteConnection _connection = new SQLiteConnection("Data Source=:memory:");
        private readonly object _lock = new object();

        public SqliteEngine()
        {
            _connection.Open();
            _connection.BindFunction(new SQLiteFunctionAttribute("GETDATE", 0, FunctionType.Scalar), new GetDate());
            _connection.BindFunction(new SQLiteFunctionAttribute("DATEDIFF", 3, FunctionType.Scalar), new DateDiff());
        }

        public void RunScript(string script)
        {
            Outcome outcome = Execute(script, null);
            if (outcome.Error != null)
                throw new InvalidOperationException("The script failed: " + outcome.Error);
        }

        public Outcome Execute(string sql, IList<Parameter> parameters)
        {
            Outcome outcome = new Outcome();
            lock (_lock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(_connection))
                    {
                        command.CommandText = Translate(sql, parameters ?? new Parameter[0], command);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                    outcome.Sets.Add(Read(reader));
                            }
                            while (reader.NextResult());
                            outcome.RecordsAffected = reader.RecordsAffected;
                        }
                    }
                }
                catch (StatementException e)
                {
                    return Outcome.Failed(e.Message, e.Number);
                }
                catch (Exception e)
                {
                    return Outcome.Failed(e.Message);
                }
            }
            return outcome;
        }

        /// <summary>
        /// Rewrites the code outside string literals and comments, and binds each parameter that
        /// the statement names.
        /// </summary>
        private static string Translate(string sql, IList<Parameter> parameters, SQLiteCommand command)
        {
            StringBuilder text = new StringBuilder();
            HashSet<string> bound = new HashSet<string>();
            foreach (Match piece in Code.Matches(sql))
            {
                string part = piece.Value;
                if (part.StartsWith("'") || part.StartsWith("--") || part.StartsWith("/*"))
                {
                    text.Append(part);
                    continue;
                }
                part = DeleteWithoutFrom.Replace(part, "DELETE$1FROM ");
                part = DateDiffPart.Replace(part, "DATEDIFF$1('$2',");
                part = Variable.Replace(part, variable =>
                {
                    string name = "@" + variable.Groups[1].Value.ToLowerInvariant();
                    Parameter parameter = parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (parameter == null)
                        throw new StatementException(137, "Must declare the scalar variable \"" + variable.Value + "\".");
                    if (parameter.NoValue)
                        throw new StatementException(8178, "The parameterized query expects the parameter '" + parameter.Name + "', which was not supplied.");
                    if (bound.Add(name))
                        command.Parameters.Add(new SQLiteParameter(name, parameter.Value));
                    return name;
                });
                text.Append(part);
            }
            return text.ToString();
        }

        private static ResultSet Read(SQLiteDataReader reader)
        {
            ResultSet set = new ResultSet();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                set.Rows.Add(row);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                set.Names.Add(reader.GetName(i));
                set.Types.Add(TypeOf(reader.GetDataTypeName(i), set.Rows.Select(r => r[i]).Where(v => !(v is DBNull)).ToList()));
            }
            return set;
        }

        /// <summary>
        /// A column's type from the type its table declares, or, for an expression, from its values.
        /// </summary>
        private static ColumnType TypeOf(string declared, List<object> values)
        {
            string name = declared.Split('(')[0].Trim().ToLowerInvariant();
            switch (name)
            {
                case "int": case "integer": case "smallint": case "tinyint":
                    return ColumnType.Int;
                case "bigint":
                    return ColumnType.BigInt;
                // Decimal, numeric and money columns come out as float here; SQL Server returns
                // them with their exact decimal or money types.
                case "float": case "real": case "double": case "decimal": case "numeric": case "money":
                    return ColumnType.Float;
                case "bit":
                    return ColumnType.Bit;
                case "binary": case "varbinary": case "image": case "blob":
                    return ColumnType.VarBinary;
                case "":
                    if (values.Count > 0 && values.All(v => v is long))
                        return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
                    if (values.Count > 0 && values.All(v => v is long || v is double))
                        return ColumnType.Float;
                    if (values.Count > 0 && values.All(v => v is byte[]))
                        return ColumnType.VarBinary;
                    return ColumnType.NVarChar;
                default:
                    // Any other declared type, datetime among them, is reported as nvarchar text
                    // here, while SQL Server reports a datetime column with a date and time type.
                    return ColumnType.NVarChar;
            }
        }

        private sealed class StatementException : Exception
        {
            public readonly int Number;

            public StatementException(int number, string message) : base(message)
            {
                Number = number;
            }
        }

        private sealed class GetDate : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                // A string in local time is returned here, where SQL Server's GETDATE returns a
                // datetime value.
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// DATEDIFF(day, start, end): the day boundaries crossed. Dates come as SQL Server reads
        /// them from text: yyyyMMdd, or yyyy-MM-dd with an optional time.
        /// </summary>
        private sealed class DateDiff : SQLiteFunction
        {
            private static readonly string[] Formats = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyyMMdd HH:mm:ss" };

            public override object Invoke(object[] args)
            {
                // an exception returned, not thrown, is how SQLite is told that the call failed
                string part = Convert.ToString(args[0], CultureInfo.InvariantCulture).ToLowerInvariant();
                // Only day parts are accepted here; SQL Server's DATEDIFF also takes parts such as
                // year, month, hour and minute.
                if (part != "dd" && part != "d" && part != "day")
                    return new NotSupportedException("The stand-in's DATEDIFF counts days only.");
                if (args[1] is DBNull || args[2] is DBNull)
                    return DBNull.Value;
                DateTime start, end;
                if (!Date(args[1], out start) || !Date(args[2], out end))
                    return new FormatException("Conversion failed when converting date and/or time from character string.");
                return (long)(end - start).TotalDays;
            }

            private static bool Date(object value, out DateTime date)
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
                // Only these text forms are read here; SQL Server also converts datetime values
                // and many other date strings.
                bool parsed = DateTime.TryParseExact(text, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                date = date.Date;
                return parsed;
            }
        }
    }
}
