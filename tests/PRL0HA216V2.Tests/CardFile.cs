/*
 * Builds an SQLite card file for the card tests: it runs the schema script on a new database in
 * its own temporary folder, then inserts one row for each given number and returns the file's
 * path.
 */
namespace PRL0HA216V2.Tests
{
	using System;
	using System.IO;
	using System.Text;
	using Microsoft.Data.Sqlite;

	/// <summary>
	/// Makes a card file from src/Cards.sql in a new temporary folder.
	/// </summary>
	internal static class CardFile
	{
		public static string Make(params string[] Numbers)
		{
			string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "cards.db");
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
			{
				connection.Open();
				// Cards.sql is a relative path, so the schema script is read from the test's
				// working directory.
				using (SqliteCommand schema = new SqliteCommand(File.ReadAllText("Cards.sql"), connection))
					schema.ExecuteNonQuery();
				foreach (string number in Numbers)
				{
					using (SqliteCommand insert = new SqliteCommand("INSERT INTO Cards (Id) VALUES ($id)", connection))
					{
						// Each number is stored as the Base64 of its UTF-8 bytes; with no numbers
						// the table stays empty.
						insert.Parameters.AddWithValue("$id", Convert.ToBase64String(Encoding.UTF8.GetBytes(number)));
						insert.ExecuteNonQuery();
					}
				}
			}
			return path;
		}
	}
}
