/*
 * Contract of the top-level host: it allocates or creates IVVPNManager instances for clients,
 * registers and unregisters users, attaches grid admins, starts and stops the HTTP gateway, and
 * lists domains and addresses.
 */
using System.Security.Principal;
using GarreLix.Security.DataAccessControl;
using GarreLix.VVPNServices;

namespace GarreLix.Security.Channels {
	public interface IVVPNFactory {
		string HostName {get;}
		string AppDirectory {get;}
		bool IsHttpGatewayServing {get;}
		//Configuration and Process Control
		int AllocateVvpnAPI(IVVPNClient User, string IPAddress, int[] SuggestedRanges, out string ApiUri);
		void StopVvpnSubsystem(IVVPNClient Client);
		/// <summary>
		/// One overload takes a Windows user name and password, the other an IVVPNClient.
		/// </summary>
		string GetVvpnUrl(string CallingIP, string WindowsUserName, string Password);
		string GetVvpnUrl(string CallingIP, IVVPNClient User);
		
		IVVPNManager GetApi();
		string GetGridHostUrl();

		//previous incarnation of CompGrid
		IVVPNManager Create(IVVPNClient Client);	
		
		void UpdateRole(IVVPNClient Client);
		string AttachGridAdmin(IVVPNClient Admin);
		string DetachGridAdmin(IVVPNClient Admin);
		void RegisterUser(IVVPNManager API, IVVPNClient Client);
		void UnregisterUser(string ClientID);
		bool KillSharedProcess(string AdminID, string ServiceTypeName);

		bool StartHttpGateway(IVVPNManager API, IVVPNClient Client);
		bool RestartHttpGateway(IVVPNClient Client);
		void StopHttpGateway(IVVPNClient Client);
		string[] ListDomains();
		string[] ListOtherIPAddresses(string IncomingIP);

		void VvpnAppDomainUnloaded(string DomainName);
	}
}
