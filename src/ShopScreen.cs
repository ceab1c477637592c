/*
 * Drives a three-tab shop screen. Each tab handler shows one of the horse, item and accessory
 * lists and hides the other two. It tints the chosen tab's button with m_SelectedColor and the
 * others with m_UnslectedSelectedColor, and turns off its parent tk2dButton's click sound while
 * turning it back on for the other two. Start opens the horse tab, and the coin label is refreshed
 * whenever GameController raises OnCoinStashChanged.
 */
using UnityEngine;

public class ShopScreen : MonoBehaviour 
{
	public GameObject m_AccessoriesButton;
	public GameObject m_HorsesButton;
	public GameObject m_ItemsButton;
	public GameObject m_HorseList;
	public GameObject m_ItemList;
	public GameObject m_AccessoryList;
	public tk2dTextMesh m_CoinStashText;

	public Color m_SelectedColor = Color.green;
	public Color m_UnslectedSelectedColor = Color.white;
	
	private void Awake ()
	{
			// Subscribed here and removed in OnDestroy; removing with a fresh delegate works
			// because delegates compare equal by target and method.
			GameController.SharedController.OnCoinStashChanged += new GameController.GameControllerFunction(OnCoinStashChanged);
	}

	private void Start ()
	{
		OnHorseButtonPressed ();
	}

	private void OnCoinStashChanged ()
	{
		// The event carries no value, so the balance is read back from the coin currency each
		// time.
		int stash = CurrencyStoreAssets.COIN_CURRENCY.GetBalance ();
		m_CoinStashText.text = stash.ToString ();
	}

	private void OnDestroy ()
	{
			GameController.SharedController.OnCoinStashChanged -= new GameController.GameControllerFunction(OnCoinStashChanged);
	}

	private void Update () 
	{		
	}

	public void OnItemButtonPressed ()
	{
		m_HorseList.SetActive (false);
		m_AccessoryList.SetActive (false);

		// The item list and items button are null-checked in every handler, so they may be left
		// unassigned; the horse and accessory fields may not.
		if (m_ItemList)
		{
			m_ItemList.SetActive (true);
		}
		
		// Setting the colour through renderer.material tints this renderer's own material instance
		// rather than the shared asset.
		m_HorsesButton.renderer.material.color = m_UnslectedSelectedColor;
		// The coloured object sits under its tk2dButton, which is read from the parent transform.
		m_HorsesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
		if (m_ItemsButton)
		{
			m_ItemsButton.renderer.material.color = m_SelectedColor;
			m_ItemsButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = false;
		}

		m_AccessoriesButton.renderer.material.color = m_UnslectedSelectedColor;
		m_AccessoriesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
	}

	public void OnAccessoriesButtonPressed ()
	{
		m_HorseList.SetActive (false);
		m_AccessoryList.SetActive (true);
		
		if (m_ItemList)
		{
			m_ItemList.SetActive (false);
		}
		
		m_HorsesButton.renderer.material.color = m_UnslectedSelectedColor;
		m_HorsesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
		if (m_ItemsButton)
		{
			m_ItemsButton.renderer.material.color = m_UnslectedSelectedColor;
			m_ItemsButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
		}
		
		m_AccessoriesButton.renderer.material.color = m_SelectedColor;
		m_AccessoriesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = false;
	}

	public void OnHorseButtonPressed ()
	{
		m_HorseList.SetActive (true);
		m_AccessoryList.SetActive (false);
		
		if (m_ItemList)
		{
			m_ItemList.SetActive (false);
		}
		
		m_HorsesButton.renderer.material.color = m_SelectedColor;
		m_HorsesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = false;
		if (m_ItemsButton)
		{
			m_ItemsButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
			m_ItemsButton.renderer.material.color = m_UnslectedSelectedColor;
		}
		
		m_AccessoriesButton.transform.parent.GetComponent<tk2dButton>().m_ButtonSoundEnabled = true;
		m_AccessoriesButton.renderer.material.color = m_UnslectedSelectedColor;
	}
}
