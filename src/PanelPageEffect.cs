/*
 * Controls a book's page visuals: a page-curl animation on _flipEffect, and fade-able page
 * sprites. FlipPage picks a clip, shows its first frame and starts a delay; Update counts the
 * delay down, plays the clip, and deactivates the effect once it stops. IsFlipDone reports when
 * that sequence is over. The fader methods all address _pageFader by page type and side.
 */
using UnityEngine;

public class PanelPageEffect : MonoBehaviour
{
    public enum PageSide
    {
        LeftSide = 0,
        RightSide,
        Max,
    }

    public GameObject _nullPages;
    /// <summary>
    /// Two faders per BookPageType, left then right, at index type×2 + side; type 1 on the right
    /// side is index 3.
    /// </summary>
    public NGUISpriteFader[] _pageFader;

    public GameObject _flipEffect = null;

    private Animation _effectAnim = null;
    private string _animName;

    private bool _playPageFlip = false;
    private float _counter = 0.0f;
    
    void Awake()
    {
        _effectAnim = null;

        DisableAll();
        
        _animName = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        // Update does nothing until the first FlipPage call fetches the Animation.
        if (_effectAnim == null)
            return;

        if (_playPageFlip)
        {
            _counter -= Time.deltaTime;
            if (_counter <= 0.0f)
            {
                _flipEffect.SetActive(true);
                _effectAnim.Play(_animName);
                _playPageFlip = false;
            }
		}
		else if (_flipEffect.activeSelf && !_effectAnim.isPlaying)
		{
			_flipEffect.SetActive(false);
		}
	}

    public void FlipPage(PageSide side, float delay)
    {
        _flipEffect.SetActive(true);

        if (_effectAnim == null)
        {
            _effectAnim = _flipEffect.GetComponent<Animation>();
        }
        
        if (side == PageSide.LeftSide)
        {
            _animName = "PageCurl_01";
        }
        else
        {
            _animName = "PageCurl_00";
        }

        // Frame 0 is sampled so the starting curl pose shows while the delay runs.
        _flipEffect.SampleAnimation(_effectAnim.GetClip(_animName), 0.0f);
            
        _counter = delay;
        _playPageFlip = true;
	}

    /// <summary>
    /// False while the delay is pending, true if no flip has ever run, otherwise true once the clip
    /// stops.
    /// </summary>
    public bool IsFlipDone()
    {
        if (_playPageFlip)
        {
            return false;
        }

        if (_effectAnim == null)
        {
            return true;
        }

        return !_effectAnim.isPlaying;
    }

    public void EnablePages(bool enable)
    {
        _nullPages.SetActive(enable);
    }

    /// <summary>
    /// Called from Awake, so the effect, every fader and the page root start hidden.
    /// </summary>
    public void DisableAll()
    {
        _flipEffect.SetActive(false);

        for (int i = 0; i < _pageFader.Length; i++)
        {
            _pageFader[i].Hide();
        }
        _nullPages.SetActive(false);
    }

    public void SetPageVisible(PageSide side, PanelBook.BookPageType type)
    {
        int idx = ((int)type * 2) + (int)side;
        _pageFader[idx].SetVisible();
	}
	
    public void HidePage(PageSide side, PanelBook.BookPageType type)
    {
        int idx = ((int)type * 2) + (int)side;
        _pageFader[idx].Hide();
    }

    public void PageFadeIn(PageSide side, PanelBook.BookPageType type, float duration, float delay)
    {
		int idx = ((int)type * 2) + (int)side;

        _pageFader[idx].FadeIn(duration, delay);
    }

    public void PageFadeOut(PageSide side, PanelBook.BookPageType type, float duration, float delay)
    {
        int idx = ((int)type * 2) + (int)side;

        _pageFader[idx].FadeOut(duration, delay);
    }

    public bool IsFadeDone(PageSide side, PanelBook.BookPageType type)
    {
        int idx = ((int)type * 2) + (int)side;

        return !_pageFader[idx].IsFading();
    }
}
