// Stand-in for the Jet OLE DB engine, which runs on Windows only. It holds only the members that
// src/Card.cs calls and hands them on to Microsoft.Data.Sqlite: the connection string's Data Source
// names an SQLite card file, which must already exist; the other keys are not used.
namespace System.Data.OleDb
{
	using System.Data.Common;
	using Microsoft.Data.Sqlite;

	public class OleDbConnection : IDisposable
	{
		internal SqliteConnection Connection { get; private set; }

		public ConnectionState State { get { return Connection.State; } }

		public OleDbConnection(string ConnectionString)
		{
			DbConnectionStringBuilder keys = new DbConnectionStringBuilder();
			keys.ConnectionString = ConnectionString;
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = (string)keys["Data Source"];
			sqlite.Mode = SqliteOpenMode.ReadWrite;
			Connection = new SqliteConnection(sqlite.ToString());
		}

		public void Open()
		{
			Connection.Open();
		}

		public void Close()
		{
			Connection.Close();
		}

		public void Dispose()
		{
			Connection.Dispose();
		}
	}

	public class OleDbCommand : IDisposable
	{
		internal SqliteCommand Command { get; private set; }

		public CommandType CommandType { set { Command.CommandType = value; } }

		public string CommandText { set { Command.CommandText = value; } }

		public OleDbCommand(string CommandText, OleDbConnection Connection)
		{
			Command = new SqliteCommand(CommandText, Connection.Connection);
		}

		public int ExecuteNonQuery()
		{
			return Command.ExecuteNonQuery();
		}

		public void Dispose()
		{
			Command.Dispose();
		}
	}

	public class OleDbDataAdapter
	{
		private OleDbCommand SelectCommand { get; set; }

		public OleDbDataAdapter(OleDbCommand SelectCommand)
		{
			this.SelectCommand = SelectCommand;
		}

		public void Fill(DataTable DataTable)
		{
			using (SqliteDataReader reader = SelectCommand.Command.ExecuteReader())
				DataTable.Load(reader);
		}
	}
}
