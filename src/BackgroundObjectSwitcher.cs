/*
 * Shows only the child object whose slot matches the game controller's current area type, and
 * turns off every other slot. Start listens for area changes only when a ParallaxObject is found
 * on this object or its parent, and it always listens for game-state changes. At start, slot 0
 * alone may be on, and only when m_ActiveForIntro or quick launch is set. Entering character
 * select applies the current area again.
 */
using UnityEngine;

//-----------------------------------------------------------------
public class BackgroundObjectSwitcher : MonoBehaviour
{
	/// <summary>
	/// The slot index is the AreaType cast to int, and the array is sized by AreaType.Max. Null
	/// slots are skipped everywhere.
	/// </summary>
	public GameObject[] m_AreaSpriteObjects = new GameObject[(int)GameController.AreaType.Max];
	public bool m_ActiveForIntro = false;

	//------------------------------------------------------------------------
	void Start()
	{
		ParallaxObject parallaxObject = GetComponent<ParallaxObject>();

		if(!parallaxObject)
		{
			parallaxObject = transform.parent.GetComponent<ParallaxObject>();
		}

		if(parallaxObject)
		{
			GameController.SharedController.OnAreaTypeChanged += OnAreaTypeChanged;
		}
		else
		{
			Debug.LogError(name + " failed to find parallax object component");
		}

		GameController.SharedController.OnGameStateChanged += OnGameStateChanged;

		for(int i = 0; i < m_AreaSpriteObjects.Length; ++i)
		{
			if(m_AreaSpriteObjects[i])
			{
				m_AreaSpriteObjects[i].SetActive((m_ActiveForIntro || GameController.SharedController.m_QuickLaunch) && i == 0);
			}
		}
	}

	//------------------------------------------------------------------------
	void OnAreaTypeChanged(int direction)
	{
		// Area changes are ignored while character select or either legal screen is showing. The
		// switch then happens when OnGameStateChanged sees character select begin.
		if(GameController.CurrentGameState != GameController.GameState.CharacterSelect
		   && GameController.CurrentGameState != GameController.GameState.LegalScreen
		   && GameController.CurrentGameState != GameController.GameState.LegalScreen2)
		{
			int currentIndex = (int)GameController.SharedController.CurrentAreaType;
			
			for(int i = 0; i < m_AreaSpriteObjects.Length; ++i)
			{
				if(m_AreaSpriteObjects[i])
				{
					m_AreaSpriteObjects[i].SetActive(i == currentIndex);
				}
			}
		}
	}

	//------------------------------------------------------------------------
	void OnGameStateChanged()
	{
		if(GameController.CurrentGameState == GameController.GameState.CharacterSelect)
		{
			// The direction argument is not read by OnAreaTypeChanged, which uses the controller's
			// current area instead.
			OnAreaTypeChanged(1);
		}
	}
}
