// Part of the SQL Server stand-in (see Program.cs): runs the T-SQL schema on SQLite, keeps each CREATE PROCEDURE
// by name, and answers SQL batches and RPC requests (stored procedures and sp_executesql) from the database.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Engine
    {
        private class Procedure
        {
            public List<string> Names = new List<string>();
            public List<SqlType> Types = new List<SqlType>();
            public string Body;
        }

        private static readonly Regex CreateProcedure = new Regex(@"^CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Parameter = new Regex(@"@(\w+)\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex Assignment = new Regex(@"^SELECT\s+@(\w+)\s*=(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The data lives in a private in-memory SQLite database, so it starts from the schema at
        /// each launch and is lost when the process ends, unlike SQL Server's stored databases.
        /// </summary>
        private readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

        public Engine(string schema)
        {
            db.Open();
            string text = Regex.Replace(schema, @"^\s*--.*$", "", RegexOptions.Multiline);
            foreach (string batch in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match m = CreateProcedure.Match(batch.Trim());
                if (!m.Success)
                {
                    if (!Execute(batch, new Dictionary<string, object>(), new Tokens(), 0xFD)) { throw new InvalidDataException("schema: " + batch); }
                    continue;
                }
                Procedure procedure = new Procedure { Body = m.Groups[3].Value };
                // Only each @name and the first word of its type are taken, so a default value in
                // the declaration is dropped and every parameter must be sent, while SQL Server
                // lets a defaulted one be left out.
                foreach (Match p in Parameter.Matches(m.Groups[2].Value))
                {
                    procedure.Names.Add(p.Groups[1].Value);
                    procedure.Types.Add(TypeOf(p.Groups[2].Value));
                }
                procedures[m.Groups[1].Value] = procedure;
            }
        }

        /// <summary>A SQL batch: ALL_HEADERS, then the text.</summary>
        public void Batch(byte[] message, Tokens reply)
        {
            int start = BitConverter.ToInt32(message, 0);
            // One connection under one lock serves every client, so requests run strictly one
            // after another and share one transaction state, unlike SQL Server's separate
            // concurrent sessions.
            lock (db)
            {
                Finish(Execute(Encoding.Unicode.GetString(message, start, message.Length - start), new Dictionary<string, object>(), reply, 0xFD), reply, 0xFD);
            }
        }

        /// <summary>An RPC request: a stored procedure by name, or sp_executesql (id 10).</summary>
        public void Rpc(byte[] message, Tokens reply)
        {
            int pos = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, pos);
            pos += 2;
            string name = "sp_executesql";
            if (nameLength == 0xFFFF) { pos += 2; }
            else
            {
                name = Encoding.Unicode.GetString(message, pos, nameLength * 2);
                pos += nameLength * 2;
            }
            pos += 2;
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            List<bool> outputs = new List<bool>();
            while (pos < message.Length)
            {
                int length = message[pos++];
                names.Add(Encoding.Unicode.GetString(message, pos, length * 2).TrimStart('@'));
                pos += length * 2;
                byte status = message[pos++];
                outputs.Add((status & 0x01) != 0);
                values.Add(ReadValue(message, ref pos));
                if ((status & 0x02) != 0) { names[names.Count - 1] = null; }
            }
            lock (db)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (name == "sp_executesql")
                {
                    // Values after the statement and its declaration string are bound as sent; the
                    // types declared in that string are ignored, unlike SQL Server, which converts
                    // each value to its declared type.
                    for (int i = 2; i < names.Count; i++) { if (names[i] != null) { parameters[names[i]] = values[i]; } }
                    Finish(Execute((string)values[0], parameters, reply, 0xFF), reply, 0xFE);
                    return;
                }
                Procedure procedure;
                if (!procedures.TryGetValue(name, out procedure))
                {
                    reply.Error(2812, "Could not find stored procedure '" + name + "'.");
                    reply.Done(0xFE, 0x02, 0);
                    return;
                }
                foreach (string declared in procedure.Names)
                {
                    int i = names.FindIndex(n => string.Equals(n, declared, StringComparison.OrdinalIgnoreCase));
                    if (i < 0)
                    {
                        reply.Error(201, "Procedure or function '" + name + "' expects parameter '@" + declared + "', which was not supplied.");
                        reply.Done(0xFE, 0x02, 0);
                        return;
                    }
                    parameters[declared] = values[i];
                }
                if (!Execute(procedure.Body, parameters, reply, 0xFF))
                {
                    reply.Done(0xFE, 0x02, 0);
                    return;
                }
                reply.ReturnStatus(0);
                for (int i = 0; i < names.Count; i++)
                {
                    int declared = procedure.Names.FindIndex(n => string.Equals(n, names[i], StringComparison.OrdinalIgnoreCase));
                    if (outputs[i] && declared >= 0)
                    {
                        reply.ReturnValue(i, "@" + procedure.Names[declared], procedure.Types[declared], parameters[procedure.Names[declared]]);
                    }
                }
                reply.Done(0xFE, 0x00, 0);
            }
        }

        private static void Finish(bool succeeded, Tokens reply, byte token)
        {
            if (token == 0xFE && succeeded) { reply.ReturnStatus(0); }
            reply.Done(token, (ushort)(succeeded ? 0x00 : 0x02), 0);
        }

        /// <summary>
        /// Runs the statements of a batch or a procedure body one by one; SELECT @name = ... sets the
        /// parameter. Each result set is followed by a DONE (or DONEINPROC); an error ends the run.
        /// </summary>
        private bool Execute(string sql, Dictionary<string, object> parameters, Tokens reply, byte doneToken)
        {
            try
            {
                foreach (string statement in Split(sql))
                {
                    Match assignment = Assignment.Match(statement);
                    using (SqliteCommand command = db.CreateCommand())
                    {
                        command.CommandText = Rewrite(assignment.Success ? "SELECT " + assignment.Groups[2].Value : statement);
                        foreach (KeyValuePair<string, object> p in parameters)
                        {
                            command.Parameters.AddWithValue("@" + p.Key, ToSqlite(p.Value));
                        }
                        if (assignment.Success)
                        {
                            // With no row the variable becomes null, and with several rows the
                            // first wins; SQL Server leaves the variable unchanged when no row
                            // comes back and assigns the last row's value when several do.
                            object value = command.ExecuteScalar();
                            parameters[assignment.Groups[1].Value] = value is DBNull ? null : value;
                            continue;
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount == 0)
                            {
                                reply.Done(doneToken, 0x11, Math.Max(reader.RecordsAffected, 0));
                                continue;
                            }
                            SqlType[] types = new SqlType[reader.FieldCount];
                            string[] names = new string[reader.FieldCount];
                            for (int i = 0; i < types.Length; i++)
                            {
                                names[i] = reader.GetName(i);
                                types[i] = TypeOf(reader.GetDataTypeName(i));
                            }
                            reply.ColumnMetadata(names, types);
                            int rows = 0;
                            while (reader.Read())
                            {
                                object[] row = new object[types.Length];
                                for (int i = 0; i < row.Length; i++) { row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i); }
                                reply.Row(row, types);
                                rows++;
                            }
                            reply.Done(doneToken, 0x11, rows);
                        }
                    }
                }
                return true;
            }
            catch (SqliteException e)
            {
                // SQLite's constraint code 19 covers NOT NULL, CHECK and foreign key failures as
                // well as duplicate keys, and each becomes 2627; anything else becomes 50000,
                // whereas SQL Server numbers each kind of failure separately.
                reply.Error(e.SqliteErrorCode == 19 ? 2627 : 50000, e.Message);
                return false;
            }
        }

        /// <summary>Splits on semicolons outside string literals.</summary>
        private static IEnumerable<string> Split(string sql)
        {
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in sql + ";")
            {
                if (c == '\'') { quoted = !quoted; }
                if (c == ';' && !quoted)
                {
                    if (current.ToString().Trim().Length > 0) { yield return current.ToString().Trim(); }
                    current.Clear();
                }
                else { current.Append(c); }
            }
        }

        /// <summary>The few rewrites SQLite needs: GETDATE() and IDENTITY columns.</summary>
        private static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"GETDATE\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        }

        private static SqlType TypeOf(string declared)
        {
            declared = (declared ?? "").ToLowerInvariant();
            if (declared.StartsWith("int")) { return SqlType.Int; }
            if (declared == "bit") { return SqlType.Bit; }
            if (declared.StartsWith("datetime")) { return SqlType.DateTime; }
            return SqlType.NVarChar;
        }

        private static object ToSqlite(object value)
        {
            if (value == null) { return DBNull.Value; }
            if (value is bool) { return (bool)value ? 1 : 0; }
            // Dates go to SQLite as text to the whole second, so fractions of a second are lost,
            // while SQL Server's datetime keeps them.
            if (value is DateTime) { return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
            return value;
        }

        /// <summary>Reads TYPE_INFO and a value of an RPC parameter (MS-TDS 2.2.5.4, 2.2.5.5).</summary>
        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6F:
                    {
                        pos++;
                        int length = m[pos++];
                        int at = pos;
                        pos += length;
                        if (length == 0) { return null; }
                        if (type == 0x68) { return m[at] != 0; }
                        if (type == 0x6F)
                        {
                            return length == 8
                                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(BitConverter.ToUInt32(m, at + 4) / 0.3)
                                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2));
                        }
                        return length == 8 ? BitConverter.ToInt64(m, at) : length == 4 ? BitConverter.ToInt32(m, at) : length == 2 ? BitConverter.ToInt16(m, at) : (object)(int)m[at];
                    }
                case 0xE7:
                    {
                        int max = BitConverter.ToUInt16(m, pos);
                        pos += 2 + 5;
                        if (max != 0xFFFF)
                        {
                            int length = BitConverter.ToUInt16(m, pos);
                            pos += 2;
                            if (length == 0xFFFF) { return null; }
                            pos += length;
                            return Encoding.Unicode.GetString(m, pos - length, length);
                        }
                        ulong total = BitConverter.ToUInt64(m, pos);
                        pos += 8;
                        if (total == ulong.MaxValue) { return null; }
                        MemoryStream text = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(m, pos)) != 0; pos += chunk)
                        {
                            pos += 4;
                            text.Write(m, pos, chunk);
                        }
                        pos += 4;
                        return Encoding.Unicode.GetString(text.ToArray());
                    }
                case 0x63:
                    {
                        pos += 4 + 5;
                        int length = BitConverter.ToInt32(m, pos);
                        pos += 4;
                        if (length < 0) { return null; }
                        pos += length;
                        return Encoding.Unicode.GetString(m, pos - length, length);
                    }
                default:
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
            }
        }
    }
}
