/*
 * Shows one row of the post-game results: a stat's name, icon, value and coin multiplier. Init
 * fills the row from PostGameStatData, and UpdateValue, also run on enable, reads the live value
 * from GameController and derives the coin bonus. ApplyScore pulses the value text and hands the
 * bonus to the parent list halfway through.
 */
using UnityEngine;
using System.Collections;

public class PostGameStat : MonoBehaviour
{
	public tk2dSprite m_ObjectSprite;
	public tk2dSprite m_CoinSprite;
	public tk2dTextMesh m_ObjectName;
	public tk2dTextMesh m_ObjectCost;
	public tk2dTextMesh m_ObjectMultiplier;
	public PostGameStatList m_ParentList;
	public Color32 m_ItemScaleColor = Color.red;
	public float m_ItemScaleSpeed = 1f;
	public float m_ItemScaleSize = 0.2f;
	
	// Private variables
	private string m_SavegameID;
	private StatType m_StatType = StatType.Max;
	private int m_FinalCoinBonus;
	private int m_MultiplierValue;
	private float m_FinalDisplayValue;
	
	
	
	
	void Awake()
	{
	}
	
	public void Init(PostGameStatData data)
	{
		m_ObjectName.text = data.objectName;
		m_SavegameID = data.savegameID;
		
		if (m_ObjectMultiplier)
		{
			m_ObjectMultiplier.text = "x" + data.multiplier.ToString();
		}
		m_MultiplierValue = data.multiplier;
		
		// A savegame key shows the stored value instead, or 0 when nothing is stored.
		if (m_SavegameID != null)
		{
			m_ObjectCost.text = PlayerPrefs.GetInt(m_SavegameID, 0).ToString();
		}
		else
		{
			m_ObjectCost.text = data.value.ToString();
		}
		
		if (data.objectIcon != null)
		{
			m_ObjectSprite.SetSprite(data.objectIcon);
		}
		else
		{
			m_ObjectSprite.gameObject.SetActive(false);
		}
		
		if (data.iconScale > 0f)
		{
			m_ObjectSprite.scale = new Vector3(data.iconScale, data.iconScale, 1f);
		}
		
		m_StatType = data.statType;
	}
	
	void OnEnable()
	{
		UpdateValue();
	}
	
	public void UpdateValue()
	{
		int score = 0;
		float scoref = 0f;
		// Distance and highest jump are floats shown with two decimals. For Max the row keeps the
		// text from Init and the bonus becomes zero.
		switch (m_StatType)
		{
			case StatType.Coins:
			{
				score = GameController.SharedController.PlayerHorse.Score;
				m_ObjectCost.text = score.ToString();
			}
			break;
			case StatType.Distance:
			{
				scoref = GameController.SharedController.DistanceTravelled;
				m_ObjectCost.text = scoref.ToString("0.00");
			}
			break;
			case StatType.HighestJump:
			{
				scoref = GameController.SharedController.HighestJump;
				m_ObjectCost.text = scoref.ToString("0.00");
			}
			break;
			case StatType.Monkeys:
			{
				score = GameController.SharedController.MonkeysHit;
				m_ObjectCost.text = score.ToString();
			}
			break;
			case StatType.Chests:
			{
				score = GameController.SharedController.ChestsOpened;
				m_ObjectCost.text = score.ToString();
			}
			break;
		}
		
		// Only one of the two values is set, so the larger is the stat. The bonus truncates it
		// first: 12.7 at multiplier 3 gives 36 coins.
		m_FinalDisplayValue = Mathf.Max(scoref, (float)score);
		m_FinalCoinBonus = (int)m_FinalDisplayValue * m_MultiplierValue;
		
		m_ObjectCost.Commit();
	}
	
	IEnumerator ApplyScore(int index)
	{
		float applyRatio = 0f;
		
		// Row index 4 alone starts the post-game music in the game-over state and passes true to
		// IncrementScore.
		if (GameController.CurrentGameState == GameController.GameState.GameOver &&
			index == 4)
		{
			SFXManager.SharedManager.StartPostGameMusic();
		}
		
		while(applyRatio < 1f)
		{
			float oldApplyRatio = applyRatio;
			applyRatio += Time.deltaTime * m_ItemScaleSpeed;
			
			// The bonus is added once, on the frame the ratio crosses 0.5.
			if (oldApplyRatio < 0.5f && applyRatio >= 0.5f)
			{
				m_ParentList.IncrementScore(m_FinalCoinBonus, (index == 4));
				
				// Update monkey achievements
				if (GameController.CurrentGameState == GameController.GameState.GameOver &&
					m_StatType == StatType.Monkeys)
				{
					// Progress is the monkey count as a percentage of 500, e.g. 125 hits gives 25.
					GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.MonkeyHit, (m_FinalDisplayValue/500f)*100);
				}
			}
			
			// The scale rises from 0 to 1 over the first half and falls back over the second;
			// ratio 0.75 gives 0.5, so at item scale size 0.2 the text is 1.1 times its size.
			float applyScale = applyRatio > 0.5f ? 1f - ((applyRatio - 0.5f) / 0.5f) : applyRatio / 0.5f;
			
			Vector3 fontScale = Vector3.one;
			fontScale *= 1f + (applyScale * m_ItemScaleSize);
			m_ObjectCost.transform.localScale = fontScale;
			
			Color32 color = Color32.Lerp(Color.white, m_ItemScaleColor, applyScale);
			m_ObjectCost.color = color;
			
			yield return null;
		}
	}
	
	public enum StatType
	{
		Coins,
		Distance,
		HighestJump,
		Monkeys,
		Chests,
		Max
	}
}
