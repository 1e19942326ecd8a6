using UnityEngine;
using System;

/// <summary>
/// This component allows you to specify one of several pre-defined filters
/// on the text field, such as allowing only numeric values or alphanumeric (just letter and numbers) only.
/// </summary>

[RequireComponent(typeof(UIInput))]
public class NGUIInputValidatorCustom : MonoBehaviour
{
	public enum Validation
	{
		None,			// No validation
		Numbers,		// Allow only numbers 0-9
		Alphanumeric,	// Allow only alphanumeric symbols
		/// <summary>
		/// Keeps only characters listed in the system font text, so glyphs the font cannot draw are
		/// removed.
		/// </summary>
		Chronicle,		// トリム文字列（indsystemfont内文字のみ）
	}

	public Validation logic;
	private UIInput _input;
	private char[] _fontCharList;

	void Start ()
	{
		_input = GetComponent<UIInput>();
		// Filtering runs only on submit, through NGUI's onSubmit callback. Typed text is not
		// changed while it is being edited.
		_input.onSubmit = OnSubmit;

		// indSystemFont.fnt 文字リスト読み込み
		TextAsset fontTextAsset = Resources.Load("Data/SystemFontTxt") as TextAsset;
		// Each character is later looked up by a linear scan of this array, so the cost of
		// Chronicle filtering grows with input length times font size.
		_fontCharList = fontTextAsset.text.ToCharArray ();
	}


	void OnSubmit (string inputString)
	{
	    DebugUtils.Log("UIInput.OnSubmit( input = " + inputString + " )", eDebugLogLevel.Verbose);
	
		if (logic == Validation.None || !enabled) return;
		
		string trim = string.Empty;
		
		if (logic == Validation.Numbers)
		{
			// Filter out non-numeral characters
			char[] chars = inputString.ToCharArray();
			
			foreach (char c in chars)
			{
				if (c >= '0' && c <= '9')
				{
					trim += c;
				}
			}
		}
		else if (logic == Validation.Alphanumeric)
		{
			// Filter out non-alphanumeral characters
			char[] chars = inputString.ToCharArray();
			
			foreach (char c in chars)
			{
				if ((c >= 'A' && c <= 'Z') ||
				    (c >= 'a' && c <= 'z') ||
				    (c >= '0' && c <= '9'))
				{
					trim += c;
				}
			}
		}
		else if (logic == Validation.Chronicle)
		{
			// Filter out characters missing from the system font
			char[] chars = inputString.ToCharArray();
			
			foreach (char c in chars)
			{
				for (int i = 0; i < _fontCharList.Length; i++)
				{
					char fc = _fontCharList[i];

					if (fc.Equals(c))
					{
						trim += c;
						break;
					}
				}
				
				// フォントデータに無い文字の場合はスキップ
			}
		}

		// Writing back only on a change means input that is already valid is left untouched.
		if (!inputString.Equals(trim))
		{
		    DebugUtils.Log("Trimmed str = " + trim, eDebugLogLevel.Verbose);
			// 変換したものに入れ替え
			_input.text = trim;
		}
	}
}
