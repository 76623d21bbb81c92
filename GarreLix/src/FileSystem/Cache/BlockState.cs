namespace GarreLix.FileSystem.Cache
{
	/// <summary>
	/// 存储变化策略：InUse->{Corrupted/Deleteded}->InUse
	/// </summary>
	public enum BlockState{InUse,Corrupted,Deleteded}
}
