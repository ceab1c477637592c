using UnityEngine;

/// <summary>
/// Post-game stat row fields filled from data; names must match what the data uses.
/// </summary>
public class PostGameStatData
{
	public string objectName;
	public string objectIcon;
	public string savegameID;
	public int multiplier;
	public int value;
	public float iconScale;
	public PostGameStat.StatType statType;
}
