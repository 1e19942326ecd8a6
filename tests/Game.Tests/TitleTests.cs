using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void Job03_ContinueLogsInDownloadsMasterDataAndReachesTheMap()
	{
		Game.ToMap();
		Assert.Equal("Map", Game.Scene);
		Assert.NotEqual("INVALID", DataManager.session.sid);
		Assert.NotNull(DataManager.chara.charainfo);
		// Strictly greater: a player stopped exactly at DirectToPresent still fails this test.
		Assert.True(DataManager.user.player.tutorial > (int)TutorialManager.TutorialStep.DirectToPresent);
	}
}
