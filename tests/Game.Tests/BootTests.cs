using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void Job01_BootMakesTheDataSingletonsAndAUuidThenChangesToTheTitle()
	{
		Game.Boot();
		Assert.Equal(new[] { GameScenes.Boot, "TitleTop" }, Game.Scenes.GetRange(0, 2));
		Assert.NotNull(DataManager.accessor);
		Assert.True(DataManager.IsEnableUUID());
		Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("UUID")));
	}
}
