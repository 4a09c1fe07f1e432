using System.Collections.Generic;
using JsonFx.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the build's jobs rest on: the bundled config and the level JSON.</summary>
public class BuildTests
{
	[Fact]
	public void BuildConfigReadsItsOptionsFromGameConfigJson()
	{
		Assert.Equal("debug", BuildConfig.BuildType);
		Assert.Equal("1.0.0", BuildConfig.BuildVersion);
		Assert.StartsWith("http://127.0.0.1:", BuildConfig.GameServerUrl);
	}

	[Fact]
	public void LevelParamsParseFromLevelJson()
	{
		var data = JsonReader.Deserialize<Dictionary<string, object>>(
			"{\"Params\": {\"m_turnsCount\": 12, \"m_itemsType\": \"OnlyColors\", \"m_timeLimit\": 60, \"m_starLimitGold\": 900}}");
		LevelManager.LevelParams levelParams;
		LevelManager.LoadLevelParams(data, out levelParams);
		Assert.Equal(12, levelParams.m_turnsCount);
		Assert.Equal(LevelManager.SimpleItemType.OnlyColors, levelParams.m_itemsType);
		Assert.Equal(900, levelParams.m_starLimitGold);
		// A timed level's turns never run out; missing keys keep their defaults.
		Assert.Equal(1000000, levelParams.TurnsCount);
		Assert.True(levelParams.m_diagonalLinks);
		Assert.NotNull(levelParams.m_colorsAndSymbolsConfig);
	}
}
