/*
 * Holds the settings of one shop entry as plain public fields with no behaviour. requiredLevel
 * starts at -1, and every other field keeps its type's default until assigned.
 */
using UnityEngine;

public class ShopObjectData
{
	public string objectName;
	public string objectIcon;
	public string objectDescription;
	public string boxBackground;
	public GameController.HorseType horse;
	public bool showHorseHead;
	public bool showIcon;
	public bool isPercentage;
	public int maxValue;
	public bool isToggle;
	public bool isButton;
	public int cost;
	public string costString;
	public float iconScale;
	public float xOffset;
	public string boughtString;
	public string savegameID;
	public bool isCurrencyPack;
	public bool canOwnMultiple;
	public bool devOnly;
	public int requiredLevel = -1;
}
