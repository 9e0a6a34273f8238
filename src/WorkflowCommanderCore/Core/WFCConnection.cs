/*
 * Opens and holds a login session for one profile through com.uc4.communication. Either
 * constructor builds or loads a WFCProfile and then calls connectToAE, which opens the connection,
 * logs in with the profile's plain-text storedPassword, keeps any login message and fetches the
 * session info. The getter-backed properties read live from the login result and the session info,
 * so they only work once connectToAE has run. Their setters discard values.
 */
using System;
using System.Security;
using System.IO;
using com.uc4.communication;
using com.uc4.communication.requests;


namespace WFC.Core
{
	public class WFCConnection
	{
		private WFCProfile WFCProfile { get; set; }
		private CreateSession aeLogin { get; set; }

		public Connection aeConnection { get; set; }
		public ConnectionAttributes aeSystemInfo { get; set; }
		public bool loggedIn { get { return aeLogin.isLoginSuccessful(); } set { } }
		public string username { get { return aeSystemInfo.getUserName(); } set { } }
		public string department { get { return aeSystemInfo.getDepartment(); }  set { } }
		public string systemname { get { return aeSystemInfo.getSystemName(); } set { } }
		public string serverversion { get { return aeSystemInfo.getServerVersion(); } set { } }
		/// <summary>
		/// int.Parse throws FormatException if the server's value is not numeric; sessionId behaves
		/// the same way.
		/// </summary>
		public int client { get { return int.Parse(aeSystemInfo.getClient()); }  set { } }
		public int sessionId { get { return int.Parse(aeSystemInfo.getSessionId()); } set { } }
		public bool status { get { return aeSystemInfo.isValid(); } set { } }
		public string message { get; set; }



		/// <summary>
		/// Example: session 42, user U, department D, system S, version 12, client 100 gives "42 -
		/// U (D) @ S (v12) client 100".
		/// </summary>
		public string whereAmI() {
			return this.sessionId + " - " + this.username + " (" + this.department + ") @ " + this.systemname + " (v" + this.serverversion + ") client " + this.client;
		}



		public WFCConnection(string username, string department, SecureString password, string server, int client, int port) {
			this.WFCProfile = new WFCProfile(username, department, password, server, client, port);
			connectToAE();
		}

		/// <summary>
		/// The profile name resolves to &lt;name&gt;.xml in the user's personal folder, as
		/// WFCProfile.readFromFile builds the path.
		/// </summary>
		public WFCConnection(string profile) {
			try {
				this.WFCProfile = WFCProfile.readFromFile(profile);
			} catch (Exception e) {
				throw e;
			}
			connectToAE();
		}



		public void connectToAE() {
			try {
				this.aeConnection = Connection.open(this.WFCProfile.server, this.WFCProfile.port);
				this.aeLogin = this.aeConnection.login(this.WFCProfile.client, this.WFCProfile.username, this.WFCProfile.department, this.WFCProfile.storedPassword, 'E');
			} catch (Exception e) {
				throw e;
			}

			// Message check
			try {
				// If reading the message box throws, the exception is swallowed and message stays
				// null, which the cmdlet treats as "no message".
				this.message = this.aeLogin.getMessageBox().ToString();
			}catch { }
			

			// The username, department and similar properties dereference aeSystemInfo, so they
			// throw until this assignment has run.
			this.aeSystemInfo = this.aeConnection.getSessionInfo();

			if (!this.loggedIn) {
			}
		}

		public FileInfo saveProfile(string profile) {
			return this.WFCProfile.saveToFile(profile);
		}

		/// <summary>
		/// Blocks until the server answers the request over the connection opened in connectToAE.
		/// </summary>
		public void sendRequest(XMLRequest request) {
			try {
				this.aeConnection.sendRequestAndWait(request);
			} catch (Exception e) {
				throw e;
			}
		}

	
	}
}
