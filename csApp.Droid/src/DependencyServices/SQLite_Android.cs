using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace csApp.Droid.DependencyServices
{
    /// <summary>The app's local SQLite databases: one file per DSID in the app's own folder.</summary>
    class SQLite_Android : ISQLite
    {
        public DbConnection GetConnection2(string DSID)
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DSID.ToLower() + ".db3");
            return new SqliteConnection("Data Source=" + file);
        }
    }
}
