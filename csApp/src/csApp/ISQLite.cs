using System.Data.Common;

namespace csApp
{
    /// <summary>The platform's local SQLite database: one per DSID.</summary>
    public interface ISQLite
    {
        DbConnection GetConnection2(string DSID);
    }

    /// <summary>The platform's file tools (the Android head's FileSystem).</summary>
    public interface ITools
    {
        string ExternalStorageDirectory();
        string DirectoryDocuments();
        string SaveCount(string msg);
        void OpenSettings();
        /// <summary>Lets the user pick a file and returns its path, or null (desktop only).</summary>
        string openFileDialog();
    }
}
