/*
 * Delegate type for status notifications carrying a StatusEventArgs payload.
 */
using GarreLix.Security.DataAccessControl;

namespace GarreLix.Security.WebAuthentication {
	#region Event Delegates
	public delegate void StatusEventHandler(object sender, StatusEventArgs e);
	#endregion	
}
