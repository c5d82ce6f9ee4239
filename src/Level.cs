/*
 * Plain data for a single level, serializable as public fields, with a copy method that duplicates
 * another level's values into this instance.
 */
using UnityEngine;

public class Level {
	public int index;

	public string uiColor;

	public string matColor;

	public int platformCount;

	public float angleMax;

	public int[] sectionStarts;

	public string[] prefabsForSection;

	public Level() {
	}

	public void CopyFrom(Level level) {
		this.index = level.index;
		this.uiColor = level.uiColor;
		this.matColor = level.matColor;
		this.platformCount = level.platformCount;
		this.angleMax = level.angleMax;
		// Clone gives this level its own arrays, so later writes to the source's arrays don't show
		// here; a null source array throws.
		this.sectionStarts = (int[]) level.sectionStarts.Clone ();
		this.prefabsForSection = (string[]) level.prefabsForSection.Clone ();
	}
}
