// Stand-in for the Automation Engine's client API (uc4.jar, com.uc4.communication), not Automic's code:
// only the members that WFC.Core.WFCConnection calls. It talks to the Engine over TCP, a line a message,
// its fields separated by tabs; every answer is read from the Engine.
using System.IO;
using System.Net.Sockets;
using com.uc4.communication.requests;

namespace com.uc4.communication
{
	public class Connection
	{
		private StreamReader reader;
		private StreamWriter writer;
		private ConnectionAttributes sessionInfo;

		public static Connection open(string server, int port) {
			NetworkStream stream = new TcpClient(server, port).GetStream();
			return new Connection { reader = new StreamReader(stream), writer = new StreamWriter(stream) { AutoFlush = true } };
		}

		private string[] send(params object[] fields) {
			writer.WriteLine(string.Join("\t", fields));
			string answer = reader.ReadLine();
			if (answer == null) throw new IOException("The Automation Engine closed the connection.");
			return answer.Split('\t');
		}

		public CreateSession login(int client, string user, string department, string password, char language) {
			string[] answer = send("LOGIN", client, user, department, password, language);
			bool ok = answer[0] == "OK";
			sessionInfo = new ConnectionAttributes(user, department, client.ToString(), ok ? answer[1] : null, ok ? answer[2] : null, ok ? answer[3] : null);
			return new CreateSession(ok, ok ? null : answer[1]);
		}

		public ConnectionAttributes getSessionInfo() { return sessionInfo; }

		public void sendRequestAndWait(XMLRequest request) {
			string[] answer = send("REQUEST", request.xml);
			if (answer[0] != "OK") throw new IOException(answer[1]);
		}
	}

	public class CreateSession
	{
		private readonly bool successful;
		private readonly string messageBox;

		internal CreateSession(bool successful, string messageBox) {
			this.successful = successful;
			this.messageBox = messageBox;
		}

		public bool isLoginSuccessful() { return successful; }
		public object getMessageBox() { return messageBox; }
	}

	public class ConnectionAttributes
	{
		private readonly string userName, department, client, sessionId, systemName, serverVersion;

		internal ConnectionAttributes(string userName, string department, string client, string sessionId, string systemName, string serverVersion) {
			this.userName = userName;
			this.department = department;
			this.client = client;
			this.sessionId = sessionId;
			this.systemName = systemName;
			this.serverVersion = serverVersion;
		}

		public string getUserName() { return userName; }
		public string getDepartment() { return department; }
		public string getClient() { return client; }
		public string getSessionId() { return sessionId; }
		public string getSystemName() { return systemName; }
		public string getServerVersion() { return serverVersion; }
		public bool isValid() { return sessionId != null; }
	}
}

namespace com.uc4.communication.requests
{
	public class XMLRequest
	{
		internal readonly string xml;

		public XMLRequest(string xml) { this.xml = xml; }
	}
}
