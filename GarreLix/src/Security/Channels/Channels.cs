/*
 * Shared enumerations for transport choice, setup refusal kinds, user roles, tunnel entry kinds
 * and tunnel property keys.
 */
using System.Security.Cryptography.X509Certificates;
using GarreLix.Security.DataAccessControl;
using GarreLix.VVPNServices;
using GarreLix.VVPNServices.Events;
using GarreLix.VVPNServices.Transport;

namespace GarreLix.Security.Channels {
	#region Enumerations
	public enum SocketTypes { TCP, UDP }
	/// <summary>
	/// Values are negative, so no rejection kind equals the zero default of an unset field.
	/// </summary>
	public enum VVPNRejectionType { Hold = -1, Disconnect = -2, Redirect = -3 }
	public enum VVPNUserRole { Guest, User, Administrator }
	/// <summary>
	/// UNBOUND is zero, so an unset field defaults to it.
	/// </summary>
	public enum TunnelEntryTypes {UNBOUND = 0, P2P, SERVER, CLIENT}
	public enum TunnelProperty {EntryType, StartTime, LastAccessTime, CloseTime, Speed, InBytes, OutBytes, CallCnt, ConnStatus, LocalAddress, LocalPort, bExtRun, bCtrlRun, bIntServRun, bInPipeRun, bOutPipeRun, CurrentAppIndex, LocalDataID}
	#endregion
}
