/*
 * Wraps a Level and parses its two colour strings into Unity Colors once at construction, exposing
 * a few level fields through read-only pass-through properties.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class LevelWithColor {
	public Level level;
	public Color uiColor;
	public Color matColor;

	public LevelWithColor(Level level) {
		this.level = level;
		Color color;
		// If a string fails to parse, the colour field is left unset at its default value.
		if (ColorUtility.TryParseHtmlString (level.uiColor, out color)) {
			this.uiColor = color;
		}
		if (ColorUtility.TryParseHtmlString (level.matColor, out color)) {
			this.matColor = color;
		}
	}

	public int index {
		get { return level.index; }
	}

	public int platformCount {
		get { return level.platformCount; }
	}

	public float angleMax {
		get { return level.angleMax; }
	}

	public string[] PrefabsForPlatformIndex(int index) {
		
		string[] prefabsForSection = new string[]{ "p_reg" };
		return prefabsForSection;
	}

	public void CopyFrom(LevelWithColor levelWithColor) {
		// Copies into the existing Level object, so anyone else referencing it sees the new
		// values.
		this.level.CopyFrom (levelWithColor.level);
		this.uiColor = levelWithColor.uiColor;
		this.matColor = levelWithColor.matColor;
	}
}
