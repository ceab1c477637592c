/*
 * Swaps this tk2d sprite for the sprite of the same name in the collection that belongs to the
 * current area type. When that area has no collection or no such sprite, it hides the renderer
 * instead. Start finds the sprite id for each area's collection once, by name. After that, the
 * swap runs whenever the ParallaxObject (here or on the parent) resets its position, and when the
 * game enters character select.
 */
using UnityEngine;

//-----------------------------------------------------------------
public class BackgroundSpriteSwitcher : MonoBehaviour
{
	public tk2dSpriteCollectionData[] m_AreaSpriteCollections = new tk2dSpriteCollectionData[(int)GameController.AreaType.Max];
	/// <summary>
	/// Sprite ids found in Start, one per area. The value -1 is treated as "no sprite with that
	/// name", and slots without a collection are never read.
	/// </summary>
	private int[] m_AreaTypeSprites = new int[(int)GameController.AreaType.Max];
	private tk2dSprite m_Sprite;
	private Renderer m_Renderer;

	//------------------------------------------------------------------------
	void Start()
	{
		m_Renderer = renderer;		
		m_Sprite = GetComponent<tk2dSprite>();

		ParallaxObject parallaxObject = GetComponent<ParallaxObject>();

		if(!parallaxObject)
		{
			parallaxObject = transform.parent.GetComponent<ParallaxObject>();
		}

		if(parallaxObject)
		{
			parallaxObject.OnPositionReset += OnAreaTypeChanged;
		}
		else
		{
			Debug.LogError(name + " failed to find parallax object component");
		}

		// The name comes from the sprite set on the object, so each area collection needs a sprite
		// with exactly this name for the object to show in that area.
		string spriteName = m_Sprite.CurrentSprite.name;

		for(int i = 0; i < (int)GameController.AreaType.Max; ++i)
		{
			if(m_AreaSpriteCollections[i] != null)
			{
				m_AreaTypeSprites[i] = m_AreaSpriteCollections[i].GetSpriteIdByName(spriteName);
			}
		}

		GameController.SharedController.OnGameStateChanged += OnGameStateChanged;
	}

	//------------------------------------------------------------------------
	void OnAreaTypeChanged()
	{
		int currentIndex = (int)GameController.SharedController.CurrentAreaType;

		// Both checks are needed. For example, if area 2 has a collection but the lookup gave -1,
		// the renderer is hidden rather than showing a wrong sprite.
		if(m_AreaSpriteCollections[currentIndex] != null && m_AreaTypeSprites[currentIndex] != -1)
		{
			m_Sprite.SetSprite(m_AreaSpriteCollections[currentIndex], m_AreaTypeSprites[currentIndex]);
			m_Renderer.enabled = true;
		}
		else
		{
			m_Renderer.enabled = false;
		}
	}

	//------------------------------------------------------------------------
	void OnGameStateChanged()
	{
		if(GameController.CurrentGameState == GameController.GameState.CharacterSelect)
		{
			OnAreaTypeChanged();
		}
	}
}
