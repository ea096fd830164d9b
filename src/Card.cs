/*
 * Keeps card numbers in the Cards table of a Jet database through OLE DB, each row holding the
 * Base64 of the number's UTF-8 text. GetList reads and decodes every row. Copy moves the cards of
 * one database into another. Both go through private helpers that open one connection per call and
 * turn any failure into null or false.
 */
namespace PRL0HA216V2
{
	using System.Collections.Generic;
	using System.Data;
	using System.Data.OleDb;
	using System.IO;
	using System.Text;

	public class Card
	{
		/// <summary>
		/// When only Source exists, the whole file is copied. Otherwise every card of Source is
		/// appended as a new row in Destination. The method returns true in every path, even when
		/// reading or inserting fails.
		/// </summary>
		public static bool Copy(string Destination, string Source)
		{
			if (!File.Exists(Destination) && File.Exists(Source))
			{
				File.Copy(Source, Destination);
			}
			else
			{
				List<string> Cards = GetList(Source);
				List<string> Commands = new List<string>();
				// A null list, from a missing or empty source, leaves Commands empty.
				for (int i = 0; Cards != null && i < Cards.Count; i++)
					Commands.Add("INSERT INTO Cards VALUES ('" + Base64Encode(Cards[i]) + "')");
				ExecuteNoneQuery(Destination, Commands);
			}
			return true;
		}

		/// <summary>
		/// Returns null, never an empty list, when the query fails or the table has no rows. A row
		/// that is not valid Base64 becomes an empty string.
		/// </summary>
		public static List<string> GetList(string FileName)
		{
			DataTable dt = ExecuteQuery(FileName, @"SELECT * FROM Cards");
			if (dt != null && dt.Rows.Count > 0)
			{
				List<string> l = new List<string>();
				for (int i = 0; i < dt.Rows.Count; i++)
					l.Add(Base64Decode(dt.Rows[i].Field<string>("Id")));
				return l;
			}
			else return null;
		}

		private static string GetConnection(string FileName)
		{
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FileName + ";User ID=Admin;Jet OLEDB:Database Password=DATABASE_PASSWORD";
		}
		/// <summary>
		/// Opens a new connection for each call and returns null on any exception, such as a
		/// missing file.
		/// </summary>
		private static DataTable ExecuteQuery(string FileName, string CommandText)
		{
			using (OleDbConnection Connection = new OleDbConnection(GetConnection(FileName)))
			{
				try
				{
					DataTable Tabel = null;
					Connection.Open();
					using (OleDbCommand Command = new OleDbCommand(CommandText, Connection))
					{
						Tabel = new DataTable();
						Command.CommandType = CommandType.Text;
						OleDbDataAdapter a = new OleDbDataAdapter(Command);
						a.Fill(Tabel);
					}
					return Tabel;
				}
				catch { return null; }
				finally
				{
					if (Connection != null && Connection.State == ConnectionState.Open)
					{
						Connection.Close();
						Connection.Dispose();
					}
				}
			}
		}
		/// <summary>
		/// Runs the commands in order on one connection without a transaction, so the first failure
		/// returns false and leaves the earlier rows inserted.
		/// </summary>
		private static bool ExecuteNoneQuery(string FileName, List<string> Commands)
		{
			using (OleDbConnection Connection = new OleDbConnection(GetConnection(FileName)))
			{
				try
				{
					Connection.Open();
					for (int i = 0; i < Commands.Count; i++)
					{
						using (OleDbCommand Command = new OleDbCommand(Commands[i], Connection))
						{
							Command.CommandType = CommandType.Text;
							Command.CommandText = Commands[i];
							Command.ExecuteNonQuery();
						}
					}
					return true;
				}
				catch { return false; }
				finally
				{
					if (Connection != null && Connection.State == ConnectionState.Open)
					{
						Connection.Close();
						Connection.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// For example "AB" becomes bytes 0x41 0x42 and then "QUI=". A null input throws inside the
		/// try and gives an empty string.
		/// </summary>
		private static string Base64Encode(string Data)
		{
			byte[] bytData;
			string strData;
			try
			{
				bytData = Encoding.UTF8.GetBytes(Data);
				strData = System.Convert.ToBase64String(bytData);
			}
			catch { strData = ""; }
			return strData;
		}
		/// <summary>
		/// Reverses Base64Encode. Malformed Base64 or a null input returns an empty string instead
		/// of throwing.
		/// </summary>
		private static string Base64Decode(string Data)
		{
			UTF8Encoding encoder;
			Decoder decoder;
			byte[] bytData;
			int intData;
			char[] chrData;
			string strData;
			try
			{
				encoder = new UTF8Encoding();
				decoder = encoder.GetDecoder();
				bytData = System.Convert.FromBase64String(Data);
				intData = decoder.GetCharCount(bytData, 0, bytData.Length);
				chrData = new char[intData];
				decoder.GetChars(bytData, 0, bytData.Length, chrData, 0);
				strData = new string(chrData);
			}
			catch { strData = ""; }
			return strData;
		}
	}
}
