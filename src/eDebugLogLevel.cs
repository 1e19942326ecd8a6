//-------------------------------------------------------------------------
// DebugUtils.Log の出力レベル
public enum eDebugLogLevel
{
	Default = 0,		// 通常
	Verbose,			// 詳細（DebugUtils.Log では出力しない）
	Web,				// 通信内容
}
