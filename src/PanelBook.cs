/*
 * Drives a book's page-turn effect by remembering which side is being flipped and which paper type
 * is in use, and passing both to PanelPageEffect for flipping, fading and completion checks. A
 * sequence runs FlipPage, then StartPageFadeIn to cover the content swap, then StartPageFadeOut to
 * reveal it, polling IsFlipDone and IsFadeDone between steps.
 */
using UnityEngine;

/// <summary>
/// シナリオ画面の本。PanelPageEffect でページをめくり、ページの紙を左右それぞれフェードさせる。
/// 紙は中身の入れ替えを隠すために出す(フェードイン)、入れ替え後に消す(フェードアウト)。
/// </summary>
public class PanelBook : MonoBehaviour
{
	/// <summary>
	/// ページの紙の種類。PanelPageEffect._pageFader は種類ごとに左・右の順。
	/// </summary>
	public enum BookPageType
	{
		White,		// 解放済み
		Dark,		// 未解放
	}

	public PanelPageEffect	_pageEffect;

	private BookPageType				_pageType = BookPageType.White;
	private PanelPageEffect.PageSide	_flipSide = PanelPageEffect.PageSide.LeftSide;

	/// <summary>
	/// 紙の種類を変える。出ている前の種類の紙は消す(めくり中なら次の StartPageFadeOut が新しい種類で消す)。
	/// </summary>
	public void SetPageType(BookPageType type)
	{
		// The old type's papers are hidden on both sides only on a real change, because later
		// fades address papers of the new type and would leave the old ones showing.
		if (type != _pageType) {
			_pageEffect.HidePage(PanelPageEffect.PageSide.LeftSide, _pageType);
			_pageEffect.HidePage(PanelPageEffect.PageSide.RightSide, _pageType);
		}
		_pageType = type;
	}

	public BookPageType GetCurrentPageType()
	{
		return _pageType;
	}

	public PanelPageEffect.PageSide GetCurrentPageFlipSide()
	{
		return _flipSide;
	}

	/// <summary>
	/// side のページを delay 秒後にめくる。
	/// </summary>
	public void FlipPage(PanelPageEffect.PageSide side, BookPageType type, float delay)
	{
		// Stored so the later fade calls know which side is the flip side, so FlipPage must come
		// before StartPageFadeIn or StartPageFadeOut.
		_flipSide = side;
		_pageType = type;
		_pageEffect.EnablePages(true);
		_pageEffect.FlipPage(side, delay);
	}

	public bool IsFlipDone()
	{
		return _pageEffect.IsFlipDone();
	}

	public bool IsFadeDone(PanelPageEffect.PageSide side)
	{
		return _pageEffect.IsFadeDone(side, _pageType);
	}

	/// <summary>
	/// 紙を出す。flipSideDelay はめくる側、otherSideDelay は反対側の待ち時間。
	/// </summary>
	public void StartPageFadeIn(float duration, float flipSideDelay, float otherSideDelay)
	{
		_pageEffect.PageFadeIn(_flipSide, _pageType, duration, flipSideDelay);
		_pageEffect.PageFadeIn(OtherSide(), _pageType, duration, otherSideDelay);
	}

	/// <summary>
	/// 紙を消して中身を見せる。引数は StartPageFadeIn と同じ。
	/// </summary>
	public void StartPageFadeOut(float duration, float flipSideDelay, float otherSideDelay)
	{
		_pageEffect.PageFadeOut(_flipSide, _pageType, duration, flipSideDelay);
		_pageEffect.PageFadeOut(OtherSide(), _pageType, duration, otherSideDelay);
	}

	PanelPageEffect.PageSide OtherSide()
	{
		return (_flipSide == PanelPageEffect.PageSide.LeftSide) ? PanelPageEffect.PageSide.RightSide : PanelPageEffect.PageSide.LeftSide;
	}
}
