/*
 * Gives each user their own SQLite databases. A subclass names the file and its model tables. Once
 * Mid is set, Init opens LocalState/{Mid}/{name}.db and creates the tables, and only then does
 * Connection() return a connection. LineDB and ChatDB are each one shared instance, so Mid, Init
 * and Close affect every caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LINE.Model;
using SQLite;
using Windows.Storage;

namespace TalkBizModule.Database
{
    /// <summary>A user's SQLite database, LocalState/{Mid}/{name}.db, holding the tables of its models.</summary>
    public abstract class UserDatabase
    {
        private readonly string _name;
        private readonly Type[] _tables;
        private SQLiteAsyncConnection _connection;

        protected UserDatabase(string name, params Type[] tables)
        {
            _name = name;
            _tables = tables;
        }

        public string Mid { get; set; }

        /// <summary>Opens the database with the key (none when empty) and creates its missing tables.</summary>
        public Task Init(string key) => Task.Run(async () =>
        {
            // Mid must be set first, because a null Mid makes Path.Combine throw.
            var folder = Path.Combine(ApplicationData.Current.LocalFolder.Path, Mid);
            Directory.CreateDirectory(folder);
            // The true argument stores DateTime values as ticks, and a null key opens the file
            // without a key.
            var connection = new SQLiteAsyncConnection(new SQLiteConnectionString(Path.Combine(folder, _name + ".db"), true, string.IsNullOrEmpty(key) ? null : key));
            await connection.CreateTablesAsync(CreateFlags.None, _tables);
            // Set only after the tables exist, so Connection() gives null until Init finishes and
            // again after Close.
            _connection = connection;
        });

        public SQLiteAsyncConnection Connection() => _connection;

        public void Close()
        {
            // Blocks the caller until the close finishes.
            _connection?.CloseAsync().Wait();
            _connection = null;
        }
    }

    public sealed class LineDB : UserDatabase
    {
        private LineDB()
            : base("line", typeof(Profile), typeof(Contact), typeof(Group))
        {
        }

        public static LineDB Instance { get; } = new LineDB();

        public AsyncTableQuery<Profile> ProfileTable => Connection().Table<Profile>();
    }

    public sealed class ChatDB : UserDatabase
    {
        private ChatDB()
            : base("chat", typeof(ChatHistory))
        {
        }

        public static ChatDB Instance { get; } = new ChatDB();
    }
}
