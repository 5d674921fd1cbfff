/*
 * Keeps per-field lists of texts entered before, for entry completion. Init loads every row of the
 * autocompletion table into six in-memory lists indexed by the field number. Assign gives an entry
 * a completion model filled from its field's list, and AddText stores new text in the table and in
 * both caches. Init must run after the database is connected and before the other two.
 */
using System;
using System.Collections;
using System.Data;
using Gtk;
using GtkSharp;
using MySql.Data;
using MySql.Data.MySqlClient;
using Object = System.Object;

namespace esofokles.Engine {

	public static class Autocompletion {
		static ArrayList Fields;

		public static void Init() {
			Fields = new ArrayList();
			Fields.Add(new ArrayList());
			Fields.Add(new ArrayList());
			Fields.Add(new ArrayList());
			Fields.Add(new ArrayList());
			Fields.Add(new ArrayList());
			Fields.Add(new ArrayList());

			IDataReader reader = DB.Query("SELECT * FROM autocompletion;");
			if(reader != null) {
				while(reader.Read())
					(Fields[(int) reader["type"]] as ArrayList).Add((string) reader["text"]);

				reader.Close();
			}
		}

		public static void AddText(Entry entry, Field field) {

			if(entry.Text == "")
				return;

			// Cache and model change only when the insert succeeds, so a rejected insert such as a
			// duplicate adds nothing. The entry must have been through Assign first, because its
			// completion model is cast to ListStore.
			if(DB.FastQuery("INSERT INTO autocompletion (type, text) VALUES('" + (int) field + "', '" + DB.Escape(entry.Text) + "');") == true) {
				(Fields[(int) field] as ArrayList).Add(entry.Text);
				(entry.Completion.Model as ListStore).AppendValues(new Object[] { entry.Text });
			}
		}

		/// <summary>
		/// Each call builds a new one-column store from the cached list, and AddText later appends
		/// to that store.
		/// </summary>
		public static void Assign(Entry entry, Field field) {
			EntryCompletion EnCom = new EntryCompletion();
			ListStore Store = new ListStore(typeof(string));
			EnCom.Model = Store;
			EnCom.TextColumn = 0;
			entry.Completion = EnCom;

			foreach(string val in (Fields[(int) field] as ArrayList))
				Store.AppendValues(new Object[] { val });
		}
	}
}
