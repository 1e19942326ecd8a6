/*
 * Loads parameter tables once and serves lookups from static storage. CreateInstance reads the
 * motionlist text asset and parses it into CharaMotionList records. It must run before
 * GetCharaMotionList, which scans that array by motion ID.
 */
using UnityEngine;

/// <summary>
/// パラメーター管理.
/// </summary>
public class ParameterManager : ScriptableObject {

    static bool _isInstanceCreated = false;

	static CharaMotionList[] _charaMotion = null;	// モーション定義

	/// <summary>
	/// インスタンス作成.
	/// </summary>
    public static void CreateInstance()
    {
        if(_isInstanceCreated)
        {
            DebugUtils.Log("ParameterManager.CreateInstance() => Instance is already created", eDebugLogLevel.Verbose);
            return ;
        }
        DebugUtils.Log("ParameterManager.CreateInstance()", eDebugLogLevel.Verbose);

        {
            // キャラクターモーションリストモーションID定義	
			TextAsset asset = Resources.Load("Data/motionlist") as TextAsset;
			CreateCharaMotionList(asset.text);
        }

        _isInstanceCreated = true;
    }

	/// <summary>
	/// キャラクターモーション取得.
	/// </summary>
	/// <param name="motionID">モーションID.</param>
	public static CharaMotionList GetCharaMotionList(int motionID)
	{
		// Returns the first record whose _motionID matches, or null when none does, so a later row
		// with a duplicated ID is never returned.
		foreach(CharaMotionList motion in _charaMotion)
		{
			if( motion._motionID == motionID){
				return motion;
			}
		}

		return null;
	}

	/// <summary>
	/// キャラクターモーションリスト作成.
	/// </summary>
	private static void CreateCharaMotionList(string data)
	{	
        // obj解析データ	
		int numDataSize = CharaMotionList._dataSize;
		int sampleClassSize = CharaMotionList._dataType.Length;

		_charaMotion = new CharaMotionList[numDataSize];
		// The whole text is split on commas only, so line breaks stay inside tokens. Token 0 is
		// skipped, and every later token fills the next column, wrapping every 18 tokens into one
		// record.
		string[] line = data.Split(',');
		int column = 0;
		int row = 0;
		object[] objdata = new object[sampleClassSize];
		bool same = false;
		for(int j = 1 ; j < line.Length ; ++j )
		{	
			string sLineData = line[j];
			int enter = sLineData.IndexOf('\n');			
			// A token that starts with a line break, such as a newline followed by 7, loses that
			// first character and parses as 7.
			if(0 == enter)
				sLineData = sLineData.Substring(1);
			
			if( CharaMotionList._dataType[column] == "INT" ){
				int tempInt = 0;
				same = int.TryParse(sLineData, out tempInt);
				// When parsing fails, TryParse leaves 0 in tempInt, so after the assert the column
				// is stored as 0.
				DebugUtils.Assert(same, "Failed to Parse = " + sLineData);
				objdata[column] = tempInt;
			}else if( CharaMotionList._dataType[column] == "FLOAT" ){
				float tempInt = 0;
				float.TryParse(sLineData, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out tempInt);
				objdata[column] = tempInt;
			}else{
				objdata[column] = sLineData;
			}
			
			column += 1;
			
			if(column == sampleClassSize)
			{
				column = 0;
				_charaMotion[row] = ScriptableObject.CreateInstance(typeof(CharaMotionList)) as CharaMotionList;
                // objdata is reused for every record; SetData copies each value out before the
                // next tokens overwrite it.
                _charaMotion[row].SetData(objdata);
				row += 1;
			}
			
			if(row == numDataSize) break;
		}
	}
}
