/// <summary>
/// カードリスト項目の選択状態。
/// </summary>
public class CardSelectState
{
	public enum SelectState
	{
		None,				// 選択可能
		Selecting,			// 選択中
		SameCharacter,		// 同じキャラがパーティにいる
		CostOver,			// コスト超過
		NeedEncount,		// 未契約(邂逅クエスト前)
		InvalidCard,		// 選択できないカード
		DifferentWeapon,	// 武器進化素材にならない
	}
}
