using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using com.uc4.communication.requests;
using ModuleCmdlets;
using Xunit;

namespace WFC.Core.Tests
{
	// Starts the stand-in Engine of stubs/AEServer, with its users.txt, on a free loopback port.
	public class Engine : IDisposable
	{
		public readonly int port;
		private readonly Process process;

		public Engine() {
			// Binding to port 0 makes the system choose a free port. The probe is stopped so that
			// the Engine can bind the same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			process = Process.Start(new ProcessStartInfo("dotnet", "AEServer.dll " + port) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
			// Blocks until the Engine prints its first line, which it does after listener.Start(),
			// so no test connects before the port is open.
			process.StandardOutput.ReadLine(); // it says so once it listens
		}

		public void Dispose() { process.Kill(); }
	}

	public class WFCConnectionTests : IClassFixture<Engine>
	{
		private readonly int port;

		public WFCConnectionTests(Engine engine) { port = engine.port; }

		private WFCConnection login(string password) {
			// NetworkCredential turns the plain test string into the SecureString that
			// WFCConnection takes.
			return new WFCConnection("ADMIN", "AUTOMIC", new NetworkCredential("", password).SecurePassword, "127.0.0.1", 100, port);
		}

		[Fact]
		public void NewAEConnectionOnlyWarnsThatTheLicenceExpired() {
			using (PowerShell ps = PowerShell.Create()) {
				ps.AddCommand(new CmdletInfo("New-aeConnection", typeof(newAEConnection))).AddParameter("client", 100).AddParameter("server", "127.0.0.1")
					.AddParameter("username", "ADMIN").AddParameter("password", new NetworkCredential("", "admin").SecurePassword).AddParameter("port", port);
				// The cmdlet must return no pipeline output and report only through the warning
				// stream.
				Assert.Empty(ps.Invoke());
				Assert.Contains(ps.Streams.Warning, warning => warning.Message.Contains("Sorry your license expired."));
			}
		}

		[Fact]
		public void LogsInAUserOfTheEngineAndIsRefusedAWrongPassword() {
			WFCConnection connection = login("admin");
			Assert.True(connection.loggedIn);
			Assert.Null(connection.message);
			Assert.True(connection.sessionId > 1000);
			Assert.Equal(connection.sessionId + " - ADMIN (AUTOMIC) @ AE_STANDIN (v12.0.0) client 100", connection.whereAmI());

			WFCConnection refused = login("wrong");
			Assert.False(refused.loggedIn);
			Assert.Equal("Login refused: wrong client, user, department or password.", refused.message);
		}

		[Fact]
		public void LogsInAgainFromASavedProfile() {
			FileInfo profile = login("admin").saveProfile("wfc-test-profile");
			try {
				WFCConnection connection = new WFCConnection("wfc-test-profile");
				Assert.True(connection.loggedIn);
				Assert.Equal("ADMIN", connection.username);
			} finally {
				profile.Delete();
			}
			// Once the profile file is deleted, loading it by name must throw
			// FileNotFoundException.
			Assert.Throws<FileNotFoundException>(() => new WFCConnection("wfc-test-profile"));
		}

		[Fact]
		public void SendsARequestOnlyOnALoggedInSession() {
			XMLRequest request = new XMLRequest("<request/>");
			login("admin").sendRequest(request);
			// The refused session has no session id on the Engine, so its request gets an ERR
			// answer, and the Engine's text comes back as the IOException message.
			Assert.Equal("Request refused: not logged in.", Assert.Throws<IOException>(() => login("wrong").sendRequest(request)).Message);
		}
	}
}
