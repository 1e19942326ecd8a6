/*
 * Exposes a write-only News property that copies text into the assigned UILabel.
 */
using UnityEngine;

public class HeadLine : MonoBehaviour 
{
	public UILabel _news;
    

    public string News {
		set{
			_news.text = value;
		}
	}

	void Start () {
	
	}
	void Update () {
	
	}
}
