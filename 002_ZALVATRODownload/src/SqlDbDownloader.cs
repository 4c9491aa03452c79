using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Runs the command of a SQL dynamic URL and hands back its open reader. The connection is an
    /// OLE DB one when the connection string names a Provider, an ODBC one otherwise (Driver= or
    /// DSN=). Markup in the command text (variables, fields) is not pasted into the SQL: each piece
    /// of markup becomes a positional "?" parameter holding its evaluated value. The reader, the
    /// command and the connection stay open until Dispose.
    /// </summary>
    public class SqlDbDownloader : IDisposable
    {
        private const string ProviderKeyword = "Provider";

        private readonly IDbConnectionFactory _connectionFactory;
        private readonly DynamicUrl _dynamicUrl;
        private DbConnection _connection;
        private DbCommand _command;
        private DbDataReader _reader;
        private bool _isDisposed;

        public SqlDbDownloader(IDbConnectionFactory connectionFactory, DynamicUrl dynamicUrl)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _dynamicUrl = dynamicUrl ?? throw new ArgumentNullException(nameof(dynamicUrl));
        }

        public DbDataReader RetrieveSql(LiveDataContainer container)
        {
            PrepareCommand(container);
            _connection.Open();
            _reader = _command.ExecuteReader();
            return _reader;
        }

        public async Task<DbDataReader> RetrieveSqlAsync(LiveDataContainer container, CancellationToken cancelToken)
        {
            PrepareCommand(container);
            await _connection.OpenAsync(cancelToken).ConfigureAwait(false);
            _reader = await _command.ExecuteReaderAsync(cancelToken).ConfigureAwait(false);
            return _reader;
        }

        private void PrepareCommand(LiveDataContainer container)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(SqlDbDownloader));
            }
            if (_connection != null)
            {
                throw new InvalidOperationException("The SQL command has already been run.");
            }

            string connectionString = _dynamicUrl.ConnectionString;
            _connection = UsesOleDb(connectionString)
                ? _connectionFactory.CreateOleDbConnection(connectionString)
                : _connectionFactory.CreateOdbcConnection(connectionString);

            _command = _connection.CreateCommand();
            _command.CommandType = CommandType.Text;

            string sql = ParameterizedCommandText(_dynamicUrl.CommandText, container, out List<string> values);
            _command.CommandText = sql;
            foreach (string value in values)
            {
                DbParameter parameter = _command.CreateParameter();
                parameter.DbType = DbType.String;
                parameter.Value = (object)value ?? DBNull.Value;
                _command.Parameters.Add(parameter);
            }
        }

        private static bool UsesOleDb(string connectionString)
        {
            var builder = new DbConnectionStringBuilder();
            try
            {
                builder.ConnectionString = connectionString ?? string.Empty;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return builder.ContainsKey(ProviderKeyword);
        }

        /// <summary>
        /// Literal text is kept as written; every other markup part is replaced by "?" and its
        /// value added to values in order. Text without markup comes back unchanged.
        /// </summary>
        private static string ParameterizedCommandText(string commandText, LiveDataContainer container, out List<string> values)
        {
            values = new List<string>();
            if (string.IsNullOrEmpty(commandText))
            {
                return commandText;
            }

            Syntax syntax = Parsing.CreateParser().Syntax(commandText, out bool hasMarkup);
            if (!hasMarkup)
            {
                return commandText;
            }

            var sql = new StringBuilder();
            int index = -1;
            foreach (SyntaxComponent component in syntax.Components)
            {
                string value = component.Value(container, ref index);
                if (component is LiteralText)
                {
                    sql.Append(value);
                }
                else
                {
                    sql.Append('?');
                    values.Add(value);
                }
            }
            return sql.ToString();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            _reader?.Dispose();
            _reader = null;
            _command?.Dispose();
            _command = null;
            _connection?.Dispose();
            _connection = null;
        }
    }
}
