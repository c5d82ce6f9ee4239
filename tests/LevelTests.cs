using UnityEngine;
using Xunit;

// Job 18: level data, Level and LevelWithColor.
public class LevelTests
{
	static Level Make(string ui, string mat)
	{
		return new Level { index = 4, uiColor = ui, matColor = mat, platformCount = 30, angleMax = 45f,
			sectionStarts = new[] { 0, 10 }, prefabsForSection = new[] { "p_reg", "p_move" } };
	}

	[Fact]
	public void Job18_CopyIsIndependentAndColoursParse()
	{
		Level source = Make("#ff8000", "#00ff0080");
		Level copy = new Level();
		copy.CopyFrom(source);
		// Changes to the copy's arrays must not reach the source's, so CopyFrom copies the arrays.
		copy.sectionStarts[1] = 99;
		copy.prefabsForSection[1] = "p_spot";
		Assert.Equal((4, "#ff8000", "#00ff0080", 30, 45f), (copy.index, copy.uiColor, copy.matColor, copy.platformCount, copy.angleMax));
		Assert.Equal(new[] { 0, 10 }, source.sectionStarts);
		Assert.Equal(new[] { "p_reg", "p_move" }, source.prefabsForSection);

		LevelWithColor both = new LevelWithColor(source);
		// #ff8000 gives green 128/255 and alpha 1 when no alpha is written; #00ff0080 gives alpha
		// 128/255.
		Assert.Equal(new Color(1f, 128 / 255f, 0f, 1f), both.uiColor);
		Assert.Equal(new Color(0f, 1f, 0f, 128 / 255f), both.matColor);
		LevelWithColor bad = new LevelWithColor(Make("not a colour", "#0000ff"));
		// A colour that doesn't parse gives Color.clear; the other colour still parses.
		Assert.Equal(Color.clear, bad.uiColor);
		Assert.Equal(new Color(0f, 0f, 1f, 1f), bad.matColor);
		Assert.Equal(new[] { "p_reg" }, bad.PrefabsForPlatformIndex(25));
	}

	[Fact]
	public void LevelWithColorCopyWritesIntoTheLevelItHolds()
	{
		Level held = Make("#000000", "#000000");
		LevelWithColor target = new LevelWithColor(held);
		LevelWithColor source = new LevelWithColor(Make("#ff0000", "#00ff00"));
		source.level.index = 9;
		// The copy goes into the Level target holds, not a new one.
		target.CopyFrom(source);
		// Whoever holds the same Level sees the copy; the arrays stay the source's own.
		Assert.Same(held, target.level);
		Assert.Equal(9, held.index);
		Assert.Equal((new Color(1f, 0f, 0f, 1f), new Color(0f, 1f, 0f, 1f)), (target.uiColor, target.matColor));
		held.sectionStarts[0] = 5;
		Assert.Equal(0, source.level.sectionStarts[0]);
	}
}
