// Stand-in for DevExpress XPO's data layer and defaults (DevExpress.Xpo, which no registry
// serves): one open Microsoft.Data.Sqlite connection to a SQLite file, shared by every session on
// it (so temp tables made by raw SQL stay visible), used under one lock, and the schema upkeep.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo.DB.Exceptions;
using Microsoft.Data.Sqlite;

namespace DevExpress.Xpo
{
    /// <summary>What sessions work through; Connection is the open database connection.</summary>
    public interface IDataLayer : IDisposable
    {
        IDbConnection Connection { get; }
    }

    /// <summary>The defaults that new sessions and objects use when none is given.</summary>
    public static class XpoDefault
    {
        /// <summary>Used by the parameterless Session and UnitOfWork constructors.</summary>
        public static IDataLayer DataLayer { get; set; }

        /// <summary>Also Session.DefaultSession; objects made with no session belong to it.</summary>
        public static Session Session { get; set; }
    }

    /// <summary>A data layer on one SQLite file, opened (and the file made) at construction.</summary>
    public class SimpleDataLayer : IDataLayer
    {
        private readonly SqliteConnection connection;
        private readonly HashSet<Type> ensured = new HashSet<Type>();
        private SqliteTransaction transaction;

        /// <summary>Every use of the connection, and of the sessions' object lists, holds this.</summary>
        internal readonly object SyncRoot = new object();

        public SimpleDataLayer(string databaseFilePath)
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFilePath }.ToString());
            connection.Open();
        }

        public IDbConnection Connection => connection;

        public void Dispose()
        {
            lock (SyncRoot)
            {
                connection.Dispose();
            }
        }

        internal bool IsEnsured(Type type)
        {
            lock (SyncRoot)
            {
                return ensured.Contains(type);
            }
        }

        /// <summary>Runs the SQL with its parameters (names as given, or @p0, @p1... when names is null).</summary>
        private T Run<T>(string sql, string[] names, object[] values, Func<SqliteCommand, T> run)
        {
            lock (SyncRoot)
            {
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = transaction;
                    for (int i = 0; values != null && i < values.Length; i++)
                    {
                        string name = names != null ? names[i] : "@p" + i;
                        cmd.Parameters.AddWithValue("@:$".IndexOf(name[0]) < 0 ? "@" + name : name, ToDb(values[i]));
                    }
                    try
                    {
                        return run(cmd);
                    }
                    catch (SqliteException e)
                    {
                        if (e.SqliteErrorCode == 19)
                        {
                            throw new ConstraintViolationException(sql, e);
                        }
                        throw;
                    }
                }
            }
        }

        internal int NonQuery(string sql, string[] names, object[] values) => Run(sql, names, values, c => c.ExecuteNonQuery());

        internal object Scalar(string sql, string[] names, object[] values)
        {
            return Run(sql, names, values, c =>
            {
                object v = c.ExecuteScalar();
                return v == DBNull.Value ? null : v;
            });
        }

        /// <summary>All rows, SQL NULL as null.</summary>
        internal List<object[]> Rows(string sql, string[] names, object[] values)
        {
            return Run(sql, names, values, c =>
            {
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader r = c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row.Select(v => v == DBNull.Value ? null : v).ToArray());
                    }
                }
                return rows;
            });
        }

        internal static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value);
            }
            XPBaseObject o = value as XPBaseObject;
            if (o != null)
            {
                return o.key == 0 ? (object)DBNull.Value : o.key;
            }
            return value;
        }

        /// <summary>Runs the writes as one transaction: all or none.</summary>
        internal void InTransaction(Action write)
        {
            lock (SyncRoot)
            {
                transaction = connection.BeginTransaction();
                try
                {
                    write();
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                    transaction = null;
                }
            }
        }

        /// <summary>Makes the class's tables, missing columns and indexes (once per class and data layer).</summary>
        internal void Ensure(ClassInfo ci)
        {
            lock (SyncRoot)
            {
                if (ci.Base != null)
                {
                    Ensure(ci.Base);
                }
                if (!ensured.Add(ci.Type))
                {
                    return;
                }
                try
                {
                    bool root = ci.Base == null;
                    NonQuery("CREATE TABLE IF NOT EXISTS [" + ci.Table + "] (OID INTEGER PRIMARY KEY" + (root ? " AUTOINCREMENT)" : ")"), null, null);
                    HashSet<string> columns = new HashSet<string>(
                        Rows("PRAGMA table_info([" + ci.Table + "])", null, null).Select(r => (string)r[1]), StringComparer.OrdinalIgnoreCase);
                    IEnumerable<string> wanted = (root ? new[] { "[OptimisticLockField] INTEGER", "[GCRecord] INTEGER", "[ObjectType] TEXT" } : new string[0])
                        .Concat(ci.Declared.Select(m => "[" + m.Column + "] " + m.Sql));
                    foreach (string c in wanted.Where(c => !columns.Contains(c.Substring(1, c.IndexOf(']') - 1))))
                    {
                        NonQuery("ALTER TABLE [" + ci.Table + "] ADD COLUMN " + c, null, null);
                    }
                    if (root)
                    {
                        Index(ci.Table, new[] { "GCRecord" }, false, null);
                    }
                    foreach (Member m in ci.Declared.Where(m => m.IsRef || m.Index != null))
                    {
                        string[] cols = new[] { m.Column }.Concat(m.Index == null ? new string[0]
                            : m.Index.AdditionalFields.SelectMany(f => f.Split(';')).Select(f => f.Trim()).Where(f => f.Length > 0)).ToArray();
                        bool unique = m.Index != null && m.Index.Unique;
                        // A row marked deleted no longer holds its unique value.
                        Index(ci.Table, cols, unique, unique && ci.Deferred && ci.Table == ci.Root.Table ? "GCRecord IS NULL" : null);
                    }
                }
                catch
                {
                    ensured.Remove(ci.Type);
                    throw;
                }
            }
        }

        private void Index(string table, string[] columns, bool unique, string where)
        {
            NonQuery("CREATE " + (unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS [i" + table + "_" + string.Join("_", columns) + "] ON [" + table + "] (["
                     + string.Join("], [", columns) + "])" + (where == null ? "" : " WHERE " + where), null, null);
        }
    }
}
