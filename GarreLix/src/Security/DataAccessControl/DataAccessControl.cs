/*
 * Enumerations for remote account protocols and authorization package kinds, plus delegates for
 * authentication, busy, certificate and item response callbacks.
 */
using System;
using GarreLix.VVPNServices;

namespace GarreLix.Security.DataAccessControl {
	#region Enumerations
	public enum RemoteAccountType {Ftp, Http, Smtp}
	public enum AuthorizingPackageType {RemoteData, LocalData, WebCollection}		
	#endregion

	#region Delegates
	public delegate void AuthEventHandler(object sender, AuthEventArgs e);
	/// <summary>
	/// ReturnMsg is passed by ref, so a handler can set the reply.
	/// </summary>
	public delegate void BusyHandler(object sender, TimeSpan Wait, ref string ReturnMsg);
	public delegate void CertHandler(object sender, CertEventArgs e);
	public delegate void ItemResponseHandler(object sender, int itemindex, string state, string responder);
	#endregion
}
