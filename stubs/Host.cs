// Stand-in for the CRM host (not the host itself): attachments, the host's data session and its
// connection string, and the SQL helper.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Act.Framework;

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { None = 0, Activity = 1, miHistories = 2, miContacts = 3, Attachment = 4, Image = 5 }

    // A file attached to a record; it keeps the file's path.
    public class Attachment
    {
        internal Attachment(AttachmentMate mate, string path, string displayName)
        {
            Mate = mate;
            Path = path;
            DisplayName = displayName;
        }

        internal readonly AttachmentMate Mate;
        internal readonly string Path;
        internal readonly string DisplayName;
    }

    // The user's personal supplemental files store, kept in the host's database.
    public class Personal
    {
        private readonly SupplementalFilesDatabase sfDB;

        internal Personal(Act.Data.CommandLoader loader) { sfDB = new SupplementalFilesDatabase(loader); }
    }

    // The store's access to the database, through the session's command loader.
    internal class SupplementalFilesDatabase
    {
        private readonly Act.Data.CommandLoader commandLoader;

        internal SupplementalFilesDatabase(Act.Data.CommandLoader loader) { commandLoader = loader; }
    }

    public class SupplementalFileManagerInfo
    {
        internal readonly ActFramework Framework;

        internal SupplementalFileManagerInfo(ActFramework framework) { Framework = framework; }

        private Personal personal;

        // Made on first use: the session is opened after this manager.
        public Personal Personal => personal ?? (personal = new Personal(((Act.Data.SessionManager)Framework.SessionManager).Loader));

        public Attachment CreateAttachment(AttachmentMate mate, string path, string displayName, bool copyFile) =>
            new Attachment(mate, path, displayName);
    }
}

namespace Act.Data
{
    // Runs the host's commands against its database.
    public class CommandLoader
    {
        internal CommandLoader(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; }
    }

    // The host's data session; it keeps the connection string of the database server, which is
    // this machine.
    public class SessionManager
    {
        private readonly CommandLoader commandLoader;

        internal SessionManager(ActFramework framework)
        {
            commandLoader = new CommandLoader("provider=Sql;Data Source=127.0.0.1;Initial Catalog=" + framework.CurrentDatabase + ";User ID=ACT;Connect Timeout=1");
        }

        internal CommandLoader Loader => commandLoader;
    }
}

namespace Keystroke.SQLFunctions
{
    // Stand-in for the SQL helper: a connection to the host's database server.
    public class SQLFunctions
    {
        public SQLFunctions(ActFramework framework, string database, string password)
        {
            var builder = new SqlConnectionStringBuilder(((Act.Data.SessionManager)framework.SessionManager).Loader.ConnectionString.Replace("provider=Sql;", ""))
            {
                InitialCatalog = database,
                Password = password
            };
            sqlConnection = new SqlConnection(builder.ConnectionString);
        }

        public SqlConnection sqlConnection;

        // Stands for the sign-in service that issues the application's password: it issues none.
        public static string GetKeystrokeApplicationPass(ActFramework framework, string key, string secret) => "";
    }
}
