/*
 * Drives one row of a scrolling shop, settings or leaderboard list. Init copies a ShopObjectData
 * record into fields and onto the row's sprites and text, and picks one mode: command button,
 * on/off toggle, percentage, capped counter, currency pack or coin-priced virtual good. Clicked
 * then acts by mode, either writing a PlayerPrefs value, sending a message to GameController or
 * starting a Soomla purchase. Soomla's OnItemPurchased event reaches OnPurchased, which gives the
 * row its owned look and opens the unlock screen when this row started the purchase. Init must run
 * before Clicked, and ReInit repeats it with the stored record.
 */
using UnityEngine;
using System.Collections;

public class ShopObject : MonoBehaviour
{
	public tk2dSprite m_HorseColorCircle;
	public tk2dSprite m_HorseHeadSprite;
	public tk2dSprite m_ObjectSprite;
	public tk2dSprite m_CoinSprite;
	public tk2dTextMesh m_ObjectName;
	public tk2dTextMesh m_ObjectCost;
	public tk2dTextMesh m_ObjectDescription;
	public tk2dTextMesh m_ItemCount;
	public tk2dTextMesh m_PositionOrdinal;

	public bool m_IsLeaderboard = false;

	public ShopObjectList m_ParentList;

	ShopObjectData m_Data;

	tk2dButton m_Button;

	/// <summary>
	/// Label shown once a non-stackable item is owned. Init replaces it only when data.boughtString
	/// is non-null, so otherwise the value from an earlier Init stays.
	/// </summary>
	string m_UnlockedString = "Sold!";

	tk2dSprite m_BoxSprite;

	GameController.HorseType m_Horse;

	/// <summary>
	/// OnPurchased saves the cost label's world position here before moving the label onto the coin
	/// icon. The next Init restores it.
	/// </summary>
	Vector3 m_InitialObjectCostPosition;

	/// <summary>
	/// Meaning depends on mode: 0 or 1 for toggles, 0 to 100 in steps of 10 for percentages, 0 to
	/// m_MaxValue for counters, and the coin price for goods.
	/// </summary>
	int m_ObjectCostAmount;
	bool m_IsPercentage;
	int m_MaxValue;
	/// <summary>
	/// -1 means no requirement. Any other value is compared with PlayerPrefs "BestDifficulty" and
	/// is used as an index into RouletteWheel.m_RouletteSpokes.
	/// </summary>
	int m_RequiredLevel;
	bool m_IsToggle;
	bool m_IsCurrencyPack;
	bool m_CanOwnMultiple;
	bool m_IsButton;
	/// <summary>
	/// Tells Init to undo the label move made by OnPurchased.
	/// </summary>
	bool m_HasBeenPurchased = false;
	/// <summary>
	/// True only between this row's own Buy call and the purchase event, so the unlock screen
	/// appears only for purchases made by clicking this row.
	/// </summary>
	bool m_AwaitingPurchase = false;

	string m_SaveGameID;

	void Awake() {
		m_BoxSprite = GetComponent<tk2dSprite>();
		m_Button = GetComponent<tk2dButton>();

		// Points the row's button at the shared UI camera.
		if (m_Button)
			m_Button.viewCamera = GameController.SharedController.UICamera;
	}

	void Start() {
		// Every row hears every purchase and filters by its own ID; OnDestroy removes the
		// handler.
		Soomla.Store.StoreEvents.OnItemPurchased += OnItemPurchased;
	}

	void OnDestroy() {
		Soomla.Store.StoreEvents.OnItemPurchased -= OnItemPurchased;
	}

	/// <summary>
	/// Rows pass m_SaveGameID as the payload to Buy, so a matching info marks a purchase made under
	/// this row's ID.
	/// </summary>
	void OnItemPurchased(Soomla.Store.PurchasableVirtualItem item, string info) {
		if (info == m_SaveGameID)
			OnPurchased();
	}

	/// <summary>
	/// The first matching mode wins, in this order: button, toggle, percentage, counter, currency
	/// pack, coin good. For example, a record with both isToggle and maxValue behaves as a toggle.
	/// </summary>
	void Clicked() {

		// Ignores the click while the parent list still has residual scroll speed, so the release
		// at the end of a drag or fling does not also trigger the row.
		if (m_ParentList) {
			if (m_ParentList.m_ResidualSpeed != 0f)
				return;
		}

		if (m_IsButton) {
			SFXManager.SharedManager.PlayClick();
			// SendMessage calls the GameController method whose name equals m_SaveGameID, so for
			// button rows the ID is a method name.
			GameController.SharedController.SendMessage(m_SaveGameID);
		} else if (m_IsToggle) {
			m_ObjectCostAmount++;
			if (m_ObjectCostAmount > 1)
				m_ObjectCostAmount = 0;
			SFXManager.SharedManager.PlayClick();
			m_ObjectCost.text = m_ObjectCostAmount == 0 ? "Off\t" : "On";
			PlayerPrefs.SetInt(m_SaveGameID, m_ObjectCostAmount);
		} else if (m_IsPercentage) {
			// Cycles downward: 100, 90, ... 0, then -10 wraps back to 100.
			m_ObjectCostAmount -= 10;
			if (m_ObjectCostAmount < 0)
				m_ObjectCostAmount = 100;
			SFXManager.SharedManager.PlayClick();
			m_ObjectCost.text = m_ObjectCostAmount.ToString() + "%";
			PlayerPrefs.SetInt(m_SaveGameID, m_ObjectCostAmount);
			// Reapplies both volumes from PlayerPrefs, whichever of the two keys this row wrote.
			// For example, 90 gives a volume of 0.9.
			SFXManager.SharedManager.SetSFXVolume(PlayerPrefs.GetInt("sfxVolume", 100) / 100.0f);
			SFXManager.SharedManager.SetMusicVolume(PlayerPrefs.GetInt("musicVolume", 100) / 100.0f);
		} else if (m_MaxValue > 0) {
			// With m_MaxValue 3, successive clicks give 1, 2, 3, 0.
			m_ObjectCostAmount++;
			if (m_ObjectCostAmount > m_MaxValue)
				m_ObjectCostAmount = 0;
			SFXManager.SharedManager.PlayClick();
			m_ObjectCost.text = m_ObjectCostAmount.ToString();
			PlayerPrefs.SetInt(m_SaveGameID, m_ObjectCostAmount);
		} else if (m_IsCurrencyPack) {
			Soomla.Store.VirtualCurrencyPack pack = Soomla.Store.StoreInfo.GetPurchasableItemWithProductId(m_SaveGameID) as Soomla.Store.VirtualCurrencyPack;
			if (pack != null) {
				// Matches Init, which shows a pack whose amount is at or below the current coin
				// total as purchased. Only larger packs start a market purchase.
				if (pack.CurrencyAmount > GameController.SharedController.CoinTotal) {
					pack.Buy (m_SaveGameID);
					SFXManager.SharedManager.PlayClick();
					m_AwaitingPurchase = true;
				}
			}
		} else if (GameController.SharedController.CoinTotal >= m_ObjectCostAmount) {
			int bestDifficulty = PlayerPrefs.GetInt ("BestDifficulty", 0);
			// -1 skips the ranking check. A locked item does nothing on click.
			if (m_RequiredLevel == -1 || bestDifficulty >= m_RequiredLevel) {
				Soomla.Store.VirtualGood item = Soomla.Store.StoreInfo.GetItemByItemId(m_SaveGameID) as Soomla.Store.VirtualGood;
				// Stackable goods stop at a balance of 3. An owned non-stackable good fails both
				// tests, so its click does nothing.
				if (item.GetBalance () == 0 || (m_CanOwnMultiple && item.GetBalance() < 3)) {
					// Set before Buy, which may raise the purchase event before it returns.
					m_AwaitingPurchase = true;
					item.Buy (m_SaveGameID);
				} else if (m_CanOwnMultiple && item.GetBalance() >= 3) {
					// bounce item count instead
					SFXManager.SharedManager.PlayError();
					StartCoroutine("BounceItemCount");
				}
			}
		} else {
			StartCoroutine("BounceItemCost");
			SFXManager.SharedManager.PlayError();
		}
	}

	/// <summary>
	/// Squash-and-stretch over 0.15 s of real time, so it still runs when Time.timeScale is 0.
	/// Three equal phases go from the current x scale to (0.7, 1.3), then to (1.3, 0.7), then back
	/// to 1. The colour goes from white to pink at the midpoint and back. The last lines force
	/// scale 1 and white, since the final frame can stop short of t = 1.
	/// </summary>
	IEnumerator BounceItemCount() {
		float bounceSize = 0.3f;
		float bounceTime = 0.15f;

		Vector3 defaultScale = Vector3.one;

		Vector3 scale = defaultScale;
		float startScale = m_ItemCount.transform.localScale.x;

		float t0 = Time.realtimeSinceStartup;
		float s = 0;

		while (s < bounceTime) {
			float t = Mathf.Clamp01(s / bounceTime);

			// There are 3 'mini bounces' that we will go through, each
			// with equal time.

			float xScale = 1, yScale = 1;
			float lerpFraction = 0;
			if (t < 0.333f) {
				lerpFraction = t / 0.333f;
				yScale = Mathf.Lerp(startScale, 1 + 1 * bounceSize, lerpFraction);
				xScale = Mathf.Lerp(startScale, 1 - 1 * bounceSize, lerpFraction);
			} else if (t < 0.666f) { 
				lerpFraction = (t - 0.333f) / 0.333f;
				yScale = Mathf.Lerp(1 + 1 * bounceSize, 1 - 1 * bounceSize, lerpFraction);
				xScale = Mathf.Lerp(1 - 1 * bounceSize, 1 + 1 * bounceSize, lerpFraction);
			} else {
				lerpFraction = (t - 0.666f) / 0.333f;
				yScale = Mathf.Lerp(1 - 1 * bounceSize, 1, lerpFraction);
				xScale = Mathf.Lerp(1 + 1 * bounceSize, 1, lerpFraction);
			}

			scale = new Vector3(defaultScale.x * xScale, defaultScale.y * yScale, defaultScale.z);
			m_ItemCount.transform.localScale = scale;

			if (t < 0.5f) {
				m_ItemCount.color = Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f), t/0.5f);
			} else {
				m_ItemCount.color = Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f), 1-((t-0.5f)/0.5f));
			}

			yield return 0;
			s = Time.realtimeSinceStartup - t0;
		}

		m_ItemCount.transform.localScale = defaultScale;
		m_ItemCount.color = Color.white;
	}

	/// <summary>
	/// Same bounce and tint as BounceItemCount, applied to the cost label when coins are short.
	/// </summary>
	IEnumerator BounceItemCost() {
		float bounceSize = 0.3f;
		float bounceTime = 0.15f;

		Vector3 defaultScale = Vector3.one;

		Vector3 scale = defaultScale;
		float startScale = m_ObjectCost.transform.localScale.x;

		float t0 = Time.realtimeSinceStartup;
		float s = 0;

		while (s < bounceTime) {
			float t = Mathf.Clamp01(s / bounceTime);

			// There are 3 'mini bounces' that we will go through, each
			// with equal time.

			float xScale = 1, yScale = 1;
			float lerpFraction = 0;
			if (t < 0.333f) {
				lerpFraction = t / 0.333f;
				yScale = Mathf.Lerp(startScale, 1 + 1 * bounceSize, lerpFraction);
				xScale = Mathf.Lerp(startScale, 1 - 1 * bounceSize, lerpFraction);
			} else if (t < 0.666f) { 
				lerpFraction = (t - 0.333f) / 0.333f;
				yScale = Mathf.Lerp(1 + 1 * bounceSize, 1 - 1 * bounceSize, lerpFraction);
				xScale = Mathf.Lerp(1 - 1 * bounceSize, 1 + 1 * bounceSize, lerpFraction);
			} else {
				lerpFraction = (t - 0.666f) / 0.333f;
				yScale = Mathf.Lerp(1 - 1 * bounceSize, 1, lerpFraction);
				xScale = Mathf.Lerp(1 + 1 * bounceSize, 1, lerpFraction);
			}

			scale = new Vector3(defaultScale.x * xScale, defaultScale.y * yScale, defaultScale.z);
			m_ObjectCost.transform.localScale = scale;

			if (t < 0.5f) {
				m_ObjectCost.color = Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f), t/0.5f);
			} else {
				m_ObjectCost.color = Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f), 1-((t-0.5f)/0.5f));
			}

			yield return 0;
			s = Time.realtimeSinceStartup - t0;
		}

		m_ObjectCost.color = Color.white;
		m_ObjectCost.transform.localScale = defaultScale;
	}

	/// <summary>
	/// Runs from the purchase event, and from Init when Soomla already shows a balance or the coin
	/// total covers a pack.
	/// </summary>
	void OnPurchased() {

		// Non-stackable goods and currency packs get a light-blue tint. Stackable goods keep their
		// colour because they can be bought again.
		if (!m_IsCurrencyPack && !m_CanOwnMultiple) {
			m_BoxSprite.color = new Color (0.75f, 0.75f, 1);
		} else if (m_IsCurrencyPack) {
			m_BoxSprite.color = new Color (0.75f, 0.75f, 1);
		}

		if (!m_CanOwnMultiple) {
			m_CoinSprite.gameObject.SetActive (false);
			m_ObjectCost.text = m_UnlockedString;
			m_ObjectCost.anchor = TextAnchor.MiddleRight;
			// Saves the old spot so Init can move the label back when the row is reused.
			m_InitialObjectCostPosition = m_ObjectCost.gameObject.transform.position;
			m_ObjectCost.gameObject.transform.position = m_CoinSprite.transform.position;
			// Rebuilds the text mesh with the new text and anchor.
			m_ObjectCost.Commit();
		}
		m_HasBeenPurchased = true;



		if (m_Button) {
			m_Button.m_ButtonSoundEnabled = false;
		}

		if (m_CanOwnMultiple) {
			Soomla.Store.VirtualGood item = Soomla.Store.StoreInfo.GetItemByItemId(m_SaveGameID) as Soomla.Store.VirtualGood;
			// Shows the new balance read from Soomla after each stackable purchase.
			m_ItemCount.text = item.GetBalance().ToString();
		}



		if (m_AwaitingPurchase) {
			// Horse goods show the horse head at 0.6 scale as "UNLOCKED!". Other goods reuse this
			// row's icon sprite and scale.
			if (CurrencyStoreAssets.HORSE_CATEGORY.GoodItemIds.Contains(m_SaveGameID)) {
				GameController.SharedController.m_UnlockScreen.m_AdditionalTextOffset = 1.0f;
				GameController.SharedController.m_UnlockScreen.m_PurchasedText.text = "UNLOCKED!";

				GameController.SharedController.m_UnlockScreen.m_Item.SetSprite(m_ObjectSprite.Collection.GetSpriteIdByName("shopHead" + m_Horse.ToString()));
				GameController.SharedController.m_UnlockScreen.m_Item.scale = Vector3.one * 0.6f;
			} else {
				GameController.SharedController.m_UnlockScreen.m_AdditionalTextOffset = 0f;
				GameController.SharedController.m_UnlockScreen.m_PurchasedText.text = "PURCHASED!";

				GameController.SharedController.m_UnlockScreen.m_Item.SetSprite(m_ObjectSprite.spriteId);
				GameController.SharedController.m_UnlockScreen.m_Item.scale = m_ObjectSprite.scale;
			}
			GameController.SharedController.m_UnlockScreen.m_AchievementBoost = 5;
			GameController.SharedController.m_UnlockScreen.StartCoroutine("Activate");
			// Cleared so a later event for the same ID does not open the screen again.
			m_AwaitingPurchase = false;
		}

	}




	/// <summary>
	/// Used by ShopObjectList on enable to refresh balances and prefs. m_Data must already be set
	/// by an earlier Init.
	/// </summary>
	public void ReInit() {
		Init(m_Data);
	}

	/// <summary>
	/// Order matters: m_SaveGameID, m_CanOwnMultiple and m_IsCurrencyPack are set before any
	/// OnPurchased call below. The lock and currency-pack blocks run last, so they overwrite the
	/// cost text chosen earlier.
	/// </summary>
	public void Init(ShopObjectData data) {
		m_Data = data;


		if (m_ObjectCost) {
			m_ObjectCost.gameObject.SetActive (true);
		}
		if (m_ItemCount) {
			// Uses the new data's stackable flag; m_CanOwnMultiple is only updated further down.
			m_ItemCount.gameObject.SetActive (data.canOwnMultiple);
		}

		// m_CanOwnMultiple still holds the previous record's flag here, which matches the
		// condition under which OnPurchased moved the label.
		if (m_HasBeenPurchased && !m_CanOwnMultiple) {
			m_ObjectCost.gameObject.transform.position = m_InitialObjectCostPosition;
		}
		m_HasBeenPurchased = false;

		if (m_Button) {
			m_Button.m_ButtonSoundEnabled = false;
		}

		m_SaveGameID = data.savegameID;
		m_ObjectName.text = data.objectName;
		m_IsPercentage = data.isPercentage;
		m_MaxValue = data.maxValue;
		m_IsToggle = data.isToggle;
		m_IsButton = data.isButton;
		m_IsCurrencyPack = data.isCurrencyPack;
		m_CanOwnMultiple = data.canOwnMultiple;
		m_RequiredLevel = data.requiredLevel;
		// Resets any purchased tint or lock grey left by a previous Init.
		m_BoxSprite.color = new Color (255/255.0f, 255/255.0f, 255/255.0f);
		if (data.cost > 0 && !data.isPercentage) {
			m_CoinSprite.gameObject.SetActive (true);
		} else {
			m_CoinSprite.gameObject.SetActive (false);
		}
		
		

		// Same mode order as Clicked. Defaults when no pref is stored: toggle off, percentage 100,
		// counter 0.
		if (m_IsToggle) {
			m_ObjectCostAmount = PlayerPrefs.GetInt(m_SaveGameID, 0);
			m_ObjectCost.text = m_ObjectCostAmount == 0 ? "Off" : "On";
		} else if (m_IsPercentage) {
			m_ObjectCostAmount = PlayerPrefs.GetInt(m_SaveGameID, 100);
			m_ObjectCost.text = m_ObjectCostAmount.ToString() + "%";
		} else if (m_MaxValue > 0) {
			m_ObjectCostAmount = PlayerPrefs.GetInt(m_SaveGameID, 0);
			m_ObjectCost.text = m_ObjectCostAmount.ToString();
		} else if (data.cost > 0) {
			// data.cost only selects this branch. When an ID exists, the shown price comes from
			// Soomla's price string, and int.Parse throws if that string is not a whole number.
			m_ObjectCostAmount = data.cost;
			Soomla.Store.VirtualGood item = null;
			if (m_SaveGameID != null) {
				item = Soomla.Store.StoreInfo.GetItemByItemId(m_SaveGameID) as Soomla.Store.VirtualGood;
				m_ObjectCostAmount = int.Parse(item.PurchaseType.GetPrice());
			}
			if (m_CanOwnMultiple) {
				if (m_ItemCount != null) {
					m_ItemCount.text = item.GetBalance().ToString ();
				}
				m_ObjectCost.text = m_ObjectCostAmount.ToString ();
			} else if (item != null && item.GetBalance() > 0) {
				OnPurchased();
			} else {
				m_ObjectCost.text = m_ObjectCostAmount.ToString ();
			}
		} else if (data.costString == null) {
			m_ObjectCost.gameObject.SetActive (false);
		}

		// costString overrides the text chosen above. The lock and pack blocks below can still
		// replace it.
		if (data.costString != null) {
			m_ObjectCost.text = data.costString;
		}

		if (data.objectDescription != null) {
			m_ObjectDescription.text = data.objectDescription;
		}

		if (data.boughtString != null) {
			m_UnlockedString = data.boughtString;
		}

		if (!data.showHorseHead) {
			m_HorseHeadSprite.gameObject.SetActive(false);
		}

		if (!data.showIcon) {
			m_HorseColorCircle.gameObject.SetActive(false);
		}

		if (data.boxBackground != null) {
			m_BoxSprite.SetSprite (data.boxBackground);
		}

		if (data.objectIcon != null) {
			m_ObjectSprite.SetSprite(data.objectIcon);

			if (data.iconScale > 0f) {
				m_ObjectSprite.scale = new Vector3(data.iconScale, data.iconScale, 1f);
			}
			m_ObjectSprite.transform.localPosition = new Vector3(data.xOffset, 0f, 0f);
		} else if (m_ObjectSprite) {
			m_ObjectSprite.gameObject.SetActive(false);
		}

		int bestDifficulty = PlayerPrefs.GetInt ("BestDifficulty", 0);
		// A locked item shows a black icon and the spoke text at index requiredLevel, which must
		// be a valid spoke index. The last spoke drops "or better", since no ranking is above it.
		if (data.requiredLevel != -1 && bestDifficulty < data.requiredLevel) {
			m_ObjectSprite.color = Color.black;
			m_ObjectName.text = "Locked!";

			string difficultyString = RouletteWheel.m_RouletteSpokes [data.requiredLevel].m_Text.text;


			if (data.requiredLevel >= RouletteWheel.m_RouletteSpokes.Count - 1) {
				m_ObjectDescription.text = "Achieve a ranking of '" + difficultyString + "' to unlock!";
			} else {
				m_ObjectDescription.text = "Achieve a ranking of '" + difficultyString + "' or better to unlock!";
			}

			m_BoxSprite.color = Color.grey;
			m_ObjectCost.gameObject.SetActive (false);
			m_CoinSprite.gameObject.SetActive (false);
		} else {
			m_ObjectSprite.color = Color.white;
		}

		// A pack the coin total already covers shows as owned. Otherwise its market price is shown
		// to two decimals, for example "0.99" plus code "USD" gives "0.99 USD". The cast requires
		// the pack's purchase type to be PurchaseWithMarket.
		if (m_IsCurrencyPack) {
			Soomla.Store.VirtualCurrencyPack pack = Soomla.Store.StoreInfo.GetPurchasableItemWithProductId(m_SaveGameID) as Soomla.Store.VirtualCurrencyPack;
			if (pack != null) {
				if (GameController.SharedController.CoinTotal >= pack.CurrencyAmount) {
					OnPurchased();
				} else {
					Soomla.Store.MarketItem marketItem = ((Soomla.Store.PurchaseWithMarket)pack.PurchaseType).MarketItem;
					if (marketItem != null) {
						m_ObjectCost.text = string.Format("{0:0.00}", float.Parse(pack.PurchaseType.GetPrice())) + " " + marketItem.MarketCurrencyCode;
					} else {
						m_ObjectCost.text = string.Format("{0:0.00}", float.Parse(pack.PurchaseType.GetPrice()));
					}
				}
			}
			// Placed 0.5 units right of the coin icon, and shown even if the lock block hid it.
			m_ObjectCost.transform.position = m_CoinSprite.transform.position + new Vector3(0.5f, 0f, 0f);
			m_ObjectCost.gameObject.SetActive (true);
		}

		// Sprite names are the prefix plus the horse enum name. m_Horse keeps the horse for the
		// unlock screen in OnPurchased.
		m_HorseColorCircle.SetSprite("shopItemBg" + data.horse.ToString());
		m_HorseHeadSprite.SetSprite("shopHead" + data.horse.ToString());
		m_Horse = data.horse;
	}
}
