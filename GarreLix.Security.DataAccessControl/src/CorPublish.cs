/*
 * Declares IUnknown-based COM interop interfaces: ICorPublish returns a process enumerator
 * filtered by COR_PUB_ENUMPROCESS, or one process by id, and that enumerator yields
 * ICorPublishProcess objects through Next.
 */
using System.Runtime.InteropServices;

public enum COR_PUB_ENUMPROCESS
{
	COR_PUB_MANAGEDONLY = 1
}

[Guid("9613A0E7-5A68-11d3-8F84-00A0C9B4D50C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICorPublish
{
	ICorPublishProcessEnum EnumProcesses(COR_PUB_ENUMPROCESS ProcessType);
	ICorPublishProcess GetProcess(uint pid);
}

[Guid("C0B22967-5A69-11d3-8F84-00A0C9B4D50C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICorPublishEnum
{
	void Skip(uint celt);
	void Reset();
	ICorPublishEnum Clone();
	uint GetCount();
}

[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICorPublishProcess
{
}

[Guid("A37FBD41-5A69-11d3-8F84-00A0C9B4D50C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICorPublishProcessEnum
{
	void Skip(uint celt);
	void Reset();
	ICorPublishEnum Clone();
	uint GetCount();
	/// <summary>
	/// SizeParamIndex 2 ties the marshaled array length to celtFetched, and PreserveSig keeps
	/// failure HRESULTs from being thrown as exceptions.
	/// </summary>
	[PreserveSig]
	void Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ICorPublishProcess[] objects, out uint celtFetched);
}
