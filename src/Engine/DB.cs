/*
 * Holds one static database connection and runs plain SQL text through it. Create builds the
 * connection and remembers its connection string, Connect opens it and records whether that
 * worked, and Query and FastQuery execute statements. When a statement fails while the connection
 * is closed or broken, the user is asked whether to reconnect. On Yes, a fresh MySQL connection is
 * opened from the stored string and the statement is retried; on No, settings are saved and the
 * application quits.
 */
using System;
using System.Data;
using Mono.Unix;
using Gtk;
using GtkSharp;
using MySql.Data;
using MySql.Data.MySqlClient;

namespace esofokles.Engine {
	public class DB {
		static IDbConnection Connection;
		static string ConnectionStr;
		static bool Connected;

		public DB() {

		}

		/// <summary>
		/// Only DBType.MySQL is handled; any other type leaves Connection as it was.
		/// </summary>
		public static void Create(DBType type, string server, string user, string password, string port, string database) {

			switch(type) {
				case DBType.MySQL:
					Connection = ConnectMySQL(server, user, password, port, database, "utf8");
				break;
			}
		}

		/// <summary>
		/// After a failed open, Connected stays false, which makes CheckConnection report 0, so
		/// later failed queries are not retried.
		/// </summary>
		public static bool Connect() {
			try {
				Connection.Open();
			}
			catch {
				Connected = false;
				return false;
			}
			Connected = true;
			return true;
		}

		public static ConnectionState State() {
			if(Connection != null) return Connection.State;
			else return ConnectionState.Closed;
		}

		public static bool Disconnect() {
			if(State() == ConnectionState.Open) {
				Connection.Close();
				Connected = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns an open reader that the caller must close, or null on failure. The loop repeats
		/// only when the user chose to reconnect.
		/// </summary>
		public static IDataReader Query(string Query) {
			while(true) {
				IDbCommand Cmd = Connection.CreateCommand();
				Cmd.CommandText = Query;
				bool reconnect = false;
				
				try {
					IDataReader Reader = Cmd.ExecuteReader();
					Cmd.Dispose();
						
					return Reader;
				}
				catch(Exception e) {
					Console.WriteLine("\n\n[QUERY] " + Query);
					Console.WriteLine("[ERROR]  " + e.Message);
					int conn_check = CheckConnection();
					if(conn_check == -1) {
						// Execution continues after the quit request: reconnect stays false, so
						// null is returned.
						Settings.Close();
						Application.Quit();
					}
					else if(conn_check == 1) reconnect = true;
					if(!reconnect) {
						Cmd.Dispose();
						return null;
					}
				}
				if(!reconnect) break;
				// retry
				try {
					// A failure to reopen is swallowed; the next pass then fails again and asks
					// the user once more.
					Connection = new MySqlConnection(ConnectionStr);
					Connection.Open();
				}
				catch {

				}
			}
			return null;
		}

		/// <summary>
		/// Works like Query for statements with no result set: true on success, false when the
		/// statement failed and no reconnect was chosen.
		/// </summary>
		public static bool FastQuery(string Query) {
			while(true) {
				IDbCommand Cmd = Connection.CreateCommand();
				Cmd.CommandText = Query;
				bool reconnect = false;
				
				try {
					Cmd.ExecuteNonQuery();
					Cmd.Dispose();
				}
				catch(Exception e) {
					// Duplicate-key failures are expected by callers such as AddText, so they go
					// unlogged but still return false.
					if(e.Message.StartsWith("#23000Duplicate entry") == false) {
						Console.WriteLine("\n\n[QUERY] " + Query);
						Console.WriteLine("[ERROR]  " + e.Message);
					}
					int conn_check = CheckConnection();
					if(conn_check == -1) {
						Settings.Close();
						Application.Quit();
					}
					else if(conn_check == 1) reconnect = true;
					if(!reconnect) {
						Cmd.Dispose();
						return false;
					}
				}
				if(!reconnect) break;
				// retry
				try {
					Connection = new MySqlConnection(ConnectionStr);
					Connection.Open();
				}
				catch {

				}
			}
			return true;
		}

		/// <summary>
		/// Returns 0 when the failure was not a lost connection or no connection was ever made, 1
		/// when the user asks to reconnect, and -1 when the user declines.
		/// </summary>
		static int CheckConnection() {
			if(Connected == false) return 0;

			if(Connection.State == ConnectionState.Closed || Connection.State == ConnectionState.Broken) {
				MessageDialog dialog = new MessageDialog (null, DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.YesNo, Catalog.GetString("<b>Disconnected.</b> There is a problem with the database connection.\n" +
				                                                                                                     "Data or part of them which you has just entered may be deleted." +
				                                                                                                     "Do you want to try to connect again ?"));
				if(dialog.Run() == (int) ResponseType.Yes) {
					dialog.Destroy();
					return 1;
				}
				dialog.Destroy();
				return -1;
			}
			return 0;
		}

        // CONNECTORS
		static IDbConnection ConnectMySQL(string server, string user, string password, string port, string database, string charset) {
			// A blank server falls back to localhost and a blank port is left out; the result is
			// kept in ConnectionStr for reconnecting.
			string consstr = String.Format("Database={0};UserID={1};Password={2};charset={3};", database, user, password, charset);

			if(server != "") consstr += "Server=" + server + ";";
			else consstr += "Server=localhost;";
			
			if(port != "") consstr += "Port=" + port + ";";
			
			consstr += "Pooling=false";
			ConnectionStr = consstr;
			return new MySqlConnection(consstr);
		}

		/// <summary>
		/// Prepares text for a single-quoted SQL literal: it's becomes it''s and a\b becomes a\\b.
		/// </summary>
		public static string Escape(string text) {
			return text.Replace("\\", "\\\\").Replace("'", "''");
		}
	}
}
