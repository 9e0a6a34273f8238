/*
 * PowerShell cmdlet New-aeConnection builds a WFCConnection either from a saved profile name or
 * from credentials passed on the command line. With credentials, it can also save them as a
 * profile. Before connecting, it compares a fixed expiry date with today; once that date has
 * passed it only writes warnings and opens no connection. Any login message, a session summary and
 * the days left go to the warning stream. The connection is written to the pipeline only when
 * login succeeded.
 */
using System;
using System.Security.Principal;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using WFC.Core;



namespace ModuleCmdlets
{
	[Cmdlet(VerbsCommon.New, "aeConnection")]
	public class newAEConnection : PSCmdlet
	{
		/// <summary>
		/// The "profile" and "new" parameter sets are exclusive, so a call supplies either a
		/// profile name or the credentials below.
		/// </summary>
		[Parameter(ParameterSetName = "profile", HelpMessage = "Name of profile to load.", Mandatory = true)]
		public string profile { get; set; }

		[Parameter(ParameterSetName = "new", HelpMessage = "AE client to login into.", Mandatory = true)]
		public int client { get; set; }

		[Parameter(ParameterSetName = "new", HelpMessage = "AE server / IP.", Mandatory = true)]
		public string server { get; set; }

		[Parameter(ParameterSetName = "new", HelpMessage = "AE user to login with.", Mandatory = true)]
		public string username { get; set; }

		/// <summary>
		/// This is a public field, not a property, and it is optional; when omitted it is passed on
		/// as null.
		/// </summary>
		[Parameter(ParameterSetName = "new")]
		public string department;

		/// <summary>
		/// Saving is only reachable with the "new" set, so only credentials given on the command
		/// line are stored.
		/// </summary>
		[Parameter(ParameterSetName = "new")]
		public string saveAsProfile { get; set; }

		/// <summary>
		/// The value 2217 is used whenever -port is not given.
		/// </summary>
		[Parameter(ParameterSetName = "new")]
		public int port { get; set; } = 2217; // the AE's default port

		[Parameter(ParameterSetName = "new", Mandatory = true)]
		public SecureString password { get; set; }

		private WFCConnection WFCConnection { get; set; }
		private WFCProfile WFCProfile { get; set; }




		#region Cmdlet event handling
		protected override void BeginProcessing()
		{
			WriteDebug("** New-aeConnection start.");  // Debug only output.
		}
		#endregion

		#region Cmdlet function
		protected override void ProcessRecord()
		{
			WriteVerbose("* Initiating connection...");

			// LICENSING
			string license = "Automic Community Member / DEMO";
			DateTime expireDate = new DateTime(2016, 11, 21);
			// Both dates fall at midnight, so TotalDays is a whole number; for example, an expiry
			// 10 days ahead gives 10.
			TimeSpan expireSpan = expireDate-DateTime.Today;

			// On the expiry day itself the span is 0, which still connects.
			if (expireSpan.TotalDays<0) // license expired
			{
				WriteWarning("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
				WriteWarning("! Sorry your license expired. Like the product? Get a license!      !");
				WriteWarning("! contact@workflowcommander.example / XING / workflowcommander.example !");
				WriteWarning("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			}
			else	
			{
				// REGULAR CONNECTION
				if (!string.IsNullOrEmpty(profile)) {
					WriteDebug("** Creating connection using profile.");
					try {
						this.WFCConnection = new WFCConnection(profile);
					} catch (Exception e) {
						throw e;
					}
				} else {
					WriteDebug("** Creating connection using adhoc profile / credentials.");
					this.WFCConnection = new WFCConnection(this.username, this.department, this.password, this.server, this.client, this.port);
				}

				// Saving runs after the constructor returns, so a constructor that throws leaves
				// no file, while an unsuccessful login that does not throw still saves.
				if (this.saveAsProfile != null) {
					try {
						FileInfo profileFile = WFCConnection.saveProfile(this.saveAsProfile);
						WriteVerbose("* Profile stored: " + profileFile.FullName);
					} catch (Exception e) {
						throw e;
					}
				}

				
				if (WFCConnection.message != null) {
					WriteWarning(WFCConnection.message);
				}
				// A failed login that does not throw produces no pipeline output, only the message
				// warning if one exists.
				if (WFCConnection.loggedIn) { // a logged in session may still carry a notice
					WriteWarning("**************************************************************************************");
					WriteWarning("* WorkflowCommander is a copyrighted work by Jane Doe (contact@workflowcommander.example) *");
					WriteWarning("* >  Do only continue if you read the disclaimer, manual & licensing information.  < *");
					WriteWarning("**************************************************************************************");
						
					WriteWarning("* Connected:");
					WriteWarning("* User       " + WFCConnection.username);
					WriteWarning("* Department " + WFCConnection.department);
					WriteWarning("* Systemname " + WFCConnection.systemname);
					WriteWarning("* Client     " + WFCConnection.client);

					WriteWarning("* License    '" + license + "' expires in: " + expireSpan.TotalDays + " days.");
					// For example, 29 days left shows the extra warning and 30 days does not.
					if (expireSpan.TotalDays<30) // show warning
					{
						WriteWarning("! Your license is about to expire. Like the product? Get a license!");
						WriteWarning("! contact@workflowcommander.example / XING / workflowcommander.example");
					}


					// The emitted object is what later commands use to reach sendRequest and the
					// session properties.
					WriteObject(this.WFCConnection);
				}
				
			}
		}
		#endregion

		#region Cmdlet event handling
		protected override void EndProcessing()
		{
			WriteDebug("** New-aeConnection ended.");  // Debug only output.
		}
		#endregion
	}
}
