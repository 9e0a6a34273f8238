using System;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Net;


namespace WFC.Core
{
	/// <summary>
	/// Profile handling for local profiles
	/// </summary>
	public class WFCProfile
	{
		public string username { get; set; }
		public string department { get; set; }
		public string server { get; set; }
		public int client { get; set; }
		public int port { get; set; }
		/// <summary>
		/// Login sends this plain string, not the SecureString, so a profile read from file only
		/// needs storedPassword filled in.
		/// </summary>
		public string storedPassword { get; set; }
		public SecureString password { get; set; }


		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances in
		/// readFromFile.
		/// </summary>
		public WFCProfile() {}
		/// <summary>
		/// Profile using secure string as password.
		/// </summary>
		/// <param name="username">System.String</param>
		/// <param name="department">System.String</param>
		/// <param name="password">System.Security.SecureString</param>
		/// <param name="server">System.String</param>
		/// <param name="client">System.Int32</param>
		/// <param name="port">System.Int32</param>
		public WFCProfile(string username, string department, SecureString password, string server, int client, int port) {
			this.username = username;
			this.department = department;
			this.server = server;
			this.client = client;
			this.port = port;

			this.password = password;
			this.storedPassword = new NetworkCredential(this.username, this.password).Password; // need to store it as plain secret because of serializer
		}


		/// <summary>
		/// Serializes the CLASS to an XML and saves it in PROFILEDIR
		/// </summary>
		/// <param name="profileName"></param>
		/// <returns>System.IO.FileInfo</returns>
		public FileInfo saveToFile(string profileName) {
			// The file sits in the user's Personal folder, e.g. profileName "prod" gives
			// "<Personal>\prod.xml". readFromFile must build the same path.
			string profilefile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + profileName + ".xml";
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(WFCProfile));
				StringWriter memwriter = new StringWriter();
				// Serializing into memory first means the target file is only opened after
				// Serialize returns. A serialization error therefore leaves an existing profile
				// untouched.
				using (XmlWriter xmlwriter = XmlWriter.Create(memwriter)) {
					serializer.Serialize(xmlwriter, this);
					// StreamWriter replaces any existing file of the same name.
					using (StreamWriter file = new StreamWriter(profilefile)) {
						file.WriteLine(memwriter.ToString());
					}
				}
			} catch (Exception e) {
				throw e;
			}

			return new FileInfo(profilefile);
		}


		/// <summary>
		/// Reads an XML and deserializes it to an instance of the CLASS
		/// </summary>
		/// <param name="profileName">System.String</param> 
		/// <returns>WFC.Core.WFCProfile</returns>
		public static WFCProfile readFromFile(string profileName) {
			string profilefile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + profileName + ".xml";
			try {
				using (StreamReader file = new StreamReader(profilefile)) {
					XmlSerializer serializer = new XmlSerializer(typeof(WFCProfile));
					// Deserialize returns a new instance, and properties missing from the XML keep
					// their default values.
					return (WFCProfile)serializer.Deserialize(file);
				}
			} catch (Exception e) {
				throw e;
			}
		}
	}
}
