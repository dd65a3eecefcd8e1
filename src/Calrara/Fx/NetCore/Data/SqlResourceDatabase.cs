/*
 * Resolves SQLite connection strings from configuration and creates a context's database folder,
 * file and tables on first use. EnsureTables keeps a process-wide record keyed by context type and
 * connection string, so each pair runs the creation steps once and later calls return at once.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace Calrara.Fx.NetCore.Data
{
    /// <summary>
    /// The SQLite databases behind the services: the connection string of a SQL resource is the
    /// setting ConnectionStrings:{sqlResourceId}.
    /// </summary>
    internal static class SqlResourceDatabase
    {
        /// <summary>
        /// Key is "{context full type name}|{connection string}"; only the key's presence matters,
        /// not the value.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> EnsuredContexts = new ConcurrentDictionary<string, object>();

        public static string GetConnectionString(IConfiguration configuration, string sqlResourceName)
        {
            var connectionString = configuration.GetConnectionString(sqlResourceName);
            // A missing setting throws here, and the message names the key to add.
            if (connectionString.IsNull())
                throw new InvalidOperationException($"Missing the setting ConnectionStrings:{sqlResourceName}");
            return connectionString;
        }

        public static string GetConnectionString(IConfiguration configuration, Guid sqlResourceId)
        {
            return GetConnectionString(configuration, sqlResourceId.ToString());
        }

        /// <summary>
        /// Creates the context's tables once per process when none of them exists yet, also in a
        /// database file that another context created first (EnsureCreated would do nothing there).
        /// </summary>
        public static void EnsureTables(DbContext context)
        {
            var connectionString = context.Database.GetConnectionString();
            var key = context.GetType().FullName + "|" + connectionString;
            // Fast path without the lock; the check is repeated inside it because another thread
            // may have finished the same key in the meantime.
            if (EnsuredContexts.ContainsKey(key))
                return;

            lock (EnsuredContexts)
            {
                if (EnsuredContexts.ContainsKey(key))
                    return;

                var dataSource = new SqliteConnectionStringBuilder(connectionString).DataSource;
                // SQLite cannot create a file in a missing folder, so the folder of a path such as
                // data/x.db, resolved against the working directory, is created first.
                var folder = Path.GetDirectoryName(Path.GetFullPath(dataSource));
                if (folder.IsNotNull())
                    Directory.CreateDirectory(folder);

                var creator = context.GetService<IRelationalDatabaseCreator>();
                if (!creator.Exists())
                    creator.Create();

                // EF Core maps a scalar SQL query through a column named Value, hence the alias.
                var existingTables = context.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
                var contextTables = context.Model.GetEntityTypes().Select(e => e.GetTableName()).Where(t => t != null).Distinct();
                // Tables are created only when none of this context's tables exists yet; if some
                // already exist, nothing is created.
                if (contextTables.All(table => !existingTables.Contains(table)))
                    creator.CreateTables();

                // The key is recorded only after every step succeeds, so an exception leaves it
                // unset and the next call tries again.
                EnsuredContexts[key] = true;
            }
        }
    }
}
