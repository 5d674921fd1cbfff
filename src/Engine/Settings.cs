/*
 * Holds settings as an in-memory list of key/value options that Open loads from the settings XML
 * file and Close writes back whole, overwriting the file. Open must run first, because it creates
 * the list that Get and Set search. Set replaces the first entry with the same key in place or
 * appends a new one. The Bool helpers store True or False text and choose a default for keys that
 * are missing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace esofokles.Engine {
	public class Settings {
		static ArrayList Data;

		public Settings() {
		}

		public static bool Open() {

			Data = new ArrayList();

			StreamReader reader;
			try {
				reader = new StreamReader(FilesPaths.SettingsFile(), Encoding.UTF8);
			}
			catch {
				LoadDefaultSettings();
				return false;
			}
			XmlTextReader xml = new XmlTextReader(reader);
			// With no resolver, external references in the file are not fetched.
			xml.XmlResolver = null;

			Option opt = new Option();
			try {
				while(xml.Read()) {
					if(xml.NodeType == XmlNodeType.Element || xml.NodeType == XmlNodeType.EndElement ) {
						if(xml.Name == "option" && xml.NodeType == XmlNodeType.Element) {
							opt = new Option();
							opt.key = xml.GetAttribute("key");
							// ReadString takes the element's text content as the value.
							opt.val = xml.ReadString();
							Data.Add(opt);
						}
					}
				}
			}
			catch {
				// Options read before the malformed part stay in the list.
				LoadDefaultSettings();
				reader.Close();
				return false;
			}
			reader.Close();
			return true;
		}

		public static void Close() {
			XmlTextWriter xml = new XmlTextWriter(FilesPaths.SettingsFile(), Encoding.UTF8);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartDocument();
			xml.WriteStartElement(null, "esofoklessettings", "");

			foreach(Option item in Data) {
				xml.WriteStartElement("option");
				xml.WriteAttributeString("key", item.key);
				xml.WriteString(item.val);
				xml.WriteEndElement();
			}

			xml.WriteEndElement();
			xml.Close();
		}

		/// <summary>
		/// Returns the first match, or an empty string when the key is absent.
		/// </summary>
		public static string Get(string key) {
			foreach(Option item in Data)
				if(item.key == key)
					return item.val;

			return "";
		}

		/// <summary>
		/// A missing key reads as true here, while GetBoolDF reads it as false. Text that is not a
		/// boolean makes Convert.ToBoolean throw.
		/// </summary>
		public static bool GetBool(string key) {
			if(Get(key) == "") return true;
			return Convert.ToBoolean(Get(key));
		}

		public static bool GetBoolDF(string key) {
			if(Get(key) == "") return false;
			return Convert.ToBoolean(Get(key));
		}

		public static void Set(string key, string val) {
			int i = 0;
			foreach(Option item in Data) {
				if(item.key == key) {
					Option newopt = new Option();
					newopt.key = key;
					newopt.val = val;
					Data[i] = newopt;
					return;
				}
				i++;
			}
			Option opt = new Option();
			opt.key = key;
			opt.val = val;
			Data.Add(opt);
		}

		public static void SetBool(string key, bool val) {
			Set(key, val.ToString());
		}

		public static void LoadDefaultSettings() {
		}
	}
}
