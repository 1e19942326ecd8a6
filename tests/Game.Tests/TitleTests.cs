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
		Assert.True(DataManager.user.player.tutorial > (int)TutorialManager.TutorialStep.DirectToPresent);

		// a cached master that no longer parses is fetched again at the next log-in
		Game.ToTitle();
		System.IO.File.WriteAllBytes(FileLoader.GetDocumentsPath() + "/charainfo.data", Ionic.Zlib.GZipStream.CompressString("{\"charainfo\": [ }"));
		Game.Send("OnTouchScreen");
		Game.Settle("Map");
		Assert.NotEmpty(DataManager.chara.charainfo);
	}
}
