// Stand-in for the Automic Automation Engine, not the real server: it listens on 127.0.0.1 at the port
// given as its first argument, one TCP connection a session. It logs in only the users of users.txt
// (client,user,department,password a line) and answers requests only on a logged-in session.
using System.Net;
using System.Net.Sockets;

string[][] users = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "users.txt")).Select(line => line.Split(',')).ToArray();
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("AE stand-in listening on 127.0.0.1:" + args[0]);
int lastSessionId = 1000;
while (true) {
	TcpClient client = await listener.AcceptTcpClientAsync();
	_ = Task.Run(() => serve(client));
}

void serve(TcpClient client) {
	using (client) {
		var reader = new StreamReader(client.GetStream());
		var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
		string? sessionId = null, line;
		while ((line = reader.ReadLine()) != null) {
			string[] fields = line.Split('\t');
			if (fields[0] == "LOGIN") {
				bool known = users.Any(user => user.SequenceEqual(fields[1..5]));
				sessionId = known ? Interlocked.Increment(ref lastSessionId).ToString() : null;
				writer.WriteLine(known ? "OK\t" + sessionId + "\tAE_STANDIN\t12.0.0" : "ERR\tLogin refused: wrong client, user, department or password.");
			} else {
				writer.WriteLine(sessionId != null ? "OK\t" + sessionId : "ERR\tRequest refused: not logged in.");
			}
		}
	}
}
