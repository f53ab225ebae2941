// Stands in for SQL Server's ADO.NET provider (System.Data.SqlClient) under EF6: the "store connection" EF sees. It wraps Npgsql so that
//  * EF-generated commands (already rewritten by PgShimCommandDefinition) run on PostgreSQL,
//  * raw T-SQL (Database.SqlQuery / ExecuteSqlCommand, which EF sends via StoreConnection.CreateCommand())
//    is rewritten at execution time,
//  * SqlParameter objects (which NpgsqlParameterCollection would reject) are accepted and converted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Npgsql;
using NpgsqlTypes;
using IsolationLevel = System.Data.IsolationLevel;

namespace SqlServerOnPostgres
{
    public sealed class PgShimProviderFactory : DbProviderFactory
    {
        public static readonly PgShimProviderFactory Instance = new PgShimProviderFactory();
        private PgShimProviderFactory() { }
        public override DbConnection CreateConnection() => new PgShimConnection();
        public override DbCommand CreateCommand() => new PgShimCommand();
        /// <summary>
        /// Gives an NpgsqlParameter, not the SqlParameter that SqlClient's factory gives.
        /// </summary>
        public override DbParameter CreateParameter() => new NpgsqlParameter();
        /// <summary>
        /// Takes Npgsql's connection-string keywords, not SqlClient's.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new NpgsqlConnectionStringBuilder();
    }

    public sealed class PgShimConnection : DbConnection
    {
        public NpgsqlConnection Inner { get; }

        public PgShimConnection() : this(new NpgsqlConnection()) { }
        public PgShimConnection(NpgsqlConnection inner)
        {
            Inner = inner;
            // EF's EntityConnection listens to StateChange of the store connection.
            Inner.StateChange += (s, e) => OnStateChange(e);
        }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        /// <summary>
        /// Reports the PostgreSQL server's version, so code expecting SQL Server version numbers
        /// gets other values.
        /// </summary>
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override int ConnectionTimeout => Inner.ConnectionTimeout;
        protected override DbProviderFactory DbProviderFactory => PgShimProviderFactory.Instance;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override Task OpenAsync(CancellationToken ct) => Inner.OpenAsync(ct);
        public override void Close() => Inner.Close();
        public override void EnlistTransaction(Transaction transaction) => Inner.EnlistTransaction(transaction);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new PgShimTransaction(this, Inner.BeginTransaction(isolationLevel));
        protected override DbCommand CreateDbCommand() => new PgShimCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class PgShimTransaction : DbTransaction
    {
        private readonly PgShimConnection _conn;
        public NpgsqlTransaction Inner { get; }
        public PgShimTransaction(PgShimConnection conn, NpgsqlTransaction inner) { _conn = conn; Inner = inner; }
        protected override DbConnection DbConnection => _conn;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class PgShimCommand : DbCommand
    {
        private string _text = "";
        private bool _textIsPg;             // true when the text was already rewritten (EF-generated)
        private readonly PgShimParameterCollection _parameters = new PgShimParameterCollection();

        public static Action<string, string, string> Log = DebugLog.Write;   // (original T-SQL, PostgreSQL text, parameters)

        public override string CommandText { get => _text; set { _text = value ?? ""; _textIsPg = false; } }
        internal void SetPgText(string pgText) { _text = pgText; _textIsPg = true; }
        internal string OriginalTSql { get; set; }

        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel does nothing here, while SqlCommand.Cancel tries to stop a running command;
        /// Prepare is likewise a no-op.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new NpgsqlParameter();

        private NpgsqlCommand Build()
        {
            var conn = DbConnection as PgShimConnection
                       ?? throw new InvalidOperationException("PgShimCommand needs a PgShimConnection, got " + DbConnection?.GetType());
            string pg = _textIsPg || CommandType != CommandType.Text ? _text : TSqlToPgRewriter.Rewrite(_text);
            var cmd = new NpgsqlCommand(pg, conn.Inner)
            {
                CommandTimeout = CommandTimeout,
                CommandType = CommandType,
                Transaction = (DbTransaction as PgShimTransaction)?.Inner,
            };
            foreach (DbParameter p in _parameters) cmd.Parameters.Add(ParameterMapper.ToNpgsql(p));
            Log?.Invoke(_textIsPg ? OriginalTSql : _text, pg, string.Join(", ", cmd.Parameters.Select(x =>
                x.ParameterName + ":" + TypeName(x) + "=" + Fmt(x.Value))));
            return cmd;
        }

        private static string TypeName(NpgsqlParameter p)
        {
            try { return p.NpgsqlDbType == NpgsqlDbType.Unknown ? "untyped" : p.NpgsqlDbType.ToString(); } catch { return "untyped"; }
        }
        private static string Fmt(object v) => v == null || v == DBNull.Value ? "NULL" : v is string s ? "'" + s + "'" : v is DateTime d ? d.ToString("s") : v.ToString();

        private void CopyBackOutputs(NpgsqlCommand cmd)
        {
            foreach (DbParameter p in _parameters)
                if (p.Direction != ParameterDirection.Input)
                    p.Value = cmd.Parameters[ParameterMapper.Trim(p.ParameterName)].Value;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build()) { var n = cmd.ExecuteNonQuery(); CopyBackOutputs(cmd); return n; }
        }
        public override object ExecuteScalar()
        {
            using (var cmd = Build()) { var v = cmd.ExecuteScalar(); CopyBackOutputs(cmd); return v; }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Build().ExecuteReader(behavior);

        public override async Task<int> ExecuteNonQueryAsync(CancellationToken ct)
        {
            using (var cmd = Build()) { var n = await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false); CopyBackOutputs(cmd); return n; }
        }
        public override async Task<object> ExecuteScalarAsync(CancellationToken ct)
        {
            using (var cmd = Build()) return await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        }
        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken ct)
            => await Build().ExecuteReaderAsync(behavior, ct).ConfigureAwait(false);
    }

    /// Accepts any DbParameter (SqlParameter from app code / EF, NpgsqlParameter, ...). Name lookup ignores '@'.
    public sealed class PgShimParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _list = new List<DbParameter>();
        private static DbParameter P(object o) => o as DbParameter ?? throw new InvalidCastException("Not a DbParameter: " + o?.GetType());

        public override int Count => _list.Count;
        public override object SyncRoot => ((ICollection)_list).SyncRoot;
        public override int Add(object value) { _list.Add(P(value)); return _list.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => _list.Clear();
        public override bool Contains(object value) => _list.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _list.GetEnumerator();
        public override int IndexOf(object value) => _list.IndexOf(P(value));
        public override int IndexOf(string parameterName)
        {
            var n = ParameterMapper.Trim(parameterName);
            return _list.FindIndex(p => string.Equals(ParameterMapper.Trim(p.ParameterName), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) => _list.Insert(index, P(value));
        public override void Remove(object value) => _list.Remove(P(value));
        public override void RemoveAt(int index) => _list.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _list.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _list[index];
        protected override DbParameter GetParameter(string parameterName) => _list[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _list[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => _list[IndexOf(parameterName)] = value;
    }

    public static class ParameterMapper
    {
        public static string Trim(string name) => (name ?? "").Trim().TrimStart('@', ':');   // SQL Server ignores blanks around a declared parameter name

        public static NpgsqlParameter ToNpgsql(DbParameter p)
        {
            var value = p.Value ?? DBNull.Value;
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));   // SqlClient sends enums as their number
            if (p is NpgsqlParameter np) { var c = np.Clone(); c.Value = value; return c; }
            var r = new NpgsqlParameter { ParameterName = Trim(p.ParameterName), Direction = p.Direction, Value = value };
            if (p is SqlParameter sp)
            {
                // An untyped null SqlParameter defaults to NVarChar: send it untyped and let PostgreSQL infer.
                bool untypedNull = value == DBNull.Value && sp.SqlDbType == SqlDbType.NVarChar;
                var t = Map(sp.SqlDbType);
                if (t.HasValue && !untypedNull) r.NpgsqlDbType = t.Value;
            }
            else if (value is string)
                r.NpgsqlDbType = NpgsqlDbType.Citext;
            else if (value != DBNull.Value || p.DbType != DbType.String)
            {
                r.DbType = p.DbType == DbType.AnsiString || p.DbType == DbType.StringFixedLength || p.DbType == DbType.AnsiStringFixedLength
                    ? DbType.String : p.DbType;
            }
            // Size/Precision/Scale are deliberately not copied: Npgsql truncates strings to Size.
            return r;
        }

        public static NpgsqlDbType? Map(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.TinyInt:
                case SqlDbType.SmallInt: return NpgsqlDbType.Smallint;
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.Real: return NpgsqlDbType.Real;
                case SqlDbType.Float: return NpgsqlDbType.Double;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return NpgsqlDbType.Numeric;
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.VarChar:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.NText: return NpgsqlDbType.Citext;   // text columns are citext: compare case-insensitively like SQL Server
                case SqlDbType.Xml: return NpgsqlDbType.Text;
                case SqlDbType.UniqueIdentifier: return NpgsqlDbType.Uuid;
                case SqlDbType.Date: return NpgsqlDbType.Date;
                case SqlDbType.Time: return NpgsqlDbType.Time;
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime: return NpgsqlDbType.Timestamp;
                case SqlDbType.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return NpgsqlDbType.Bytea;
                default: return null;
            }
        }
    }

    /// The debug log of each T-SQL/PostgreSQL pair: appended to the file named by the appSetting
    /// "SqlServerOnPostgres.DebugLog" (or the environment variable of that name); off when neither is set.
    public static class DebugLog
    {
        private static readonly object Gate = new object();
        private static readonly string Path = Environment.GetEnvironmentVariable("SqlServerOnPostgres.DebugLog")
            ?? System.Configuration.ConfigurationManager.AppSettings["SqlServerOnPostgres.DebugLog"];

        public static void Write(string tsql, string pg, string parameters)
        {
            if (string.IsNullOrEmpty(Path)) return;
            lock (Gate)
                System.IO.File.AppendAllText(Path, "T-SQL> " + tsql + "\nPgSQL> " + pg + (parameters.Length > 0 ? "\nparams " + parameters : "") + "\n\n");
        }
    }
}
