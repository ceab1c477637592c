/*
 * Builds and scrolls a vertical list of ShopObject rows. A normal list reads List<ShopObjectData>
 * from an XML TextAsset in Resources once in Awake, creates one prefab per record, and re-inits
 * those rows on each enable. A leaderboard list generates 100 entries in Awake, builds rows from
 * them on every enable and destroys them on disable. Update turns mouse drags into Scroll calls,
 * and after release a decaying residual speed keeps scrolling. ShopObject reads that speed to
 * ignore clicks during it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
public class ShopObjectList : MonoBehaviour {

	public GameObject m_ListItemPrefab;
	/// <summary>
	/// Distance between rows in local units. It is also the snap unit and, together with
	/// m_VisibleItems, sets the scroll limit.
	/// </summary>
	public float m_Spacing;
	public float m_ObjectScale = 1f;
	/// <summary>
	/// A drag starts only when the press is below this fraction of screen height, measured from the
	/// top. For example, 0.2 ignores presses in the top fifth.
	/// </summary>
	public float m_ListMinY;
	
	Transform m_Transform;
	Vector2 m_MousePositionLastFrame;
	
	public string m_SourceFile;
	
	List<ShopObjectData> m_ShopObjectData = new List<ShopObjectData>();
	List<Transform> m_ListObjects = new List<Transform>();
	
	Vector3 m_InitialPosition;
	
	float m_TotalScroll;
	float m_TargetY;
	
	public bool m_ResidualScrollingEnabled;
	/// <summary>
	/// Public because ShopObject.Clicked reads it.
	/// </summary>
	public float m_ResidualSpeed;
	public float m_ResidualSpeedFilterFactor;
	public float m_ResidualSpeedReleaseRate;
	public float m_ScrollSpeedScalar = 1.0f;
	float m_MaxResidualSpeed = 50f;
	
	/// <summary>
	/// Rows that fit in view. It sets the largest scroll offset, and is 3.6 in 4:3 mode.
	/// </summary>
	float m_VisibleItems = 3;
	bool m_DragActive;
	public float m_ObjectSpacing43;
	public float m_ObjectScale43;
	public bool m_AutoSetHorseColors;

	public bool m_IsLeaderboard;
	public bool m_ResetOnEnable;
	public Vector3 m_43Offset;

	List<LeaderboardEntry> m_LeaderboardEntries;
	struct LeaderboardEntry {
		public GameController.HorseType horseType;
		public int score;
		public string playerName;
	}
	
	void Awake(){
		m_Transform = transform;
		m_InitialPosition = m_Transform.localPosition;

		if (m_IsLeaderboard) {
			m_LeaderboardEntries = new List<LeaderboardEntry>();

			// Scores run from 100000 down to 1000 for "Player 1" to "Player 100". Random.Range
			// with ints excludes its upper bound, so HorseType.Max is never picked.
			for (int i = 0; i < 100; i++) {
				LeaderboardEntry le = new LeaderboardEntry();
				le.score = (100 - i) * 1000;
				le.playerName = "Player " + (i + 1);
				le.horseType = (GameController.HorseType) Random.Range(0, (int)GameController.HorseType.Max);
				m_LeaderboardEntries.Add(le);
			}
		}

		// 4:3 layout values apply only when m_ObjectScale43 is set above zero.
		if (GameController.Is43Mode() && m_ObjectScale43 > 0) {
			m_ObjectScale = m_ObjectScale43;
			m_Spacing = m_ObjectSpacing43;

			m_InitialPosition += m_43Offset;
			m_Transform.localPosition = m_InitialPosition;

			m_VisibleItems = 3.6f;
		}

		// Leaderboard lists build their rows in OnEnable instead.
		if (!m_IsLeaderboard) {
			InitList();
		}

		
	}

	void InitList() {
		LoadShopData();
		
		// j counts placed rows, so skipped developer-only records leave no gap. i still indexes
		// the data, and it drives the ordinal and horse colour.
		int j = 0;
		
		for (int i = 0; i < m_ShopObjectData.Count; i++) {
			if (m_ShopObjectData[i].devOnly && !GameController.SharedController.m_DeveloperMode)
				continue;


			GameObject newListObject = Instantiate(m_ListItemPrefab) as GameObject;
			Transform listObjectTransform = newListObject.transform;
			listObjectTransform.parent = transform;
			Vector3 pos = Vector3.zero;
			pos.y = -j * m_Spacing;
			listObjectTransform.localPosition = pos;
			
			
			listObjectTransform.localScale = new Vector3(m_ObjectScale, m_ObjectScale, 1f);
			ShopObject so = newListObject.GetComponent<ShopObject>();
			so.m_IsLeaderboard = m_IsLeaderboard;
			so.m_ParentList = this;
			if (m_IsLeaderboard) {
				so.m_PositionOrdinal.text = AddOrdinal(i + 1);
			}
			
			if (m_AutoSetHorseColors) {
				// Overwrites each record's horse, cycling through four horses by data index.
				int colorIndex = i % 4;
				switch (colorIndex) {
				case 0:
					m_ShopObjectData[i].horse = GameController.HorseType.Horace;
					break;
				case 1:
					m_ShopObjectData[i].horse = GameController.HorseType.Pona;
					break;
				case 2:
					m_ShopObjectData[i].horse = GameController.HorseType.Una;
					break;
				case 3:
					m_ShopObjectData[i].horse = GameController.HorseType.Clint;
					break;
				}
			}
			
			so.Init(m_ShopObjectData[i]);
			
			m_ListObjects.Add(listObjectTransform);
			j++;
		}
	}
	void OnEnable() {
		if (m_IsLeaderboard) {
			InitList();
		} else {
			for (int i = 0; i < m_ListObjects.Count; i++) {
				ShopObject obj = m_ListObjects[i].GetComponent<ShopObject>();
				obj.ReInit();
			}
		}
		// Reapplies the clamp and position, which picks up a scroll reset made in OnDisable.
		Scroll(0f);
	}

	void OnDisable() {
		if (m_IsLeaderboard) {
			for (int i = 0; i < m_ListObjects.Count; i++) {
				// Rows and data are both cleared, so the next enable rebuilds the list from
				// m_LeaderboardEntries.
				Destroy(m_ListObjects[i].gameObject);
			}
			m_ListObjects.Clear();
			m_ShopObjectData.Clear();

			m_TotalScroll = 0;
			m_TargetY = 0;
		} else if (m_ResetOnEnable) {
			m_TotalScroll = 0;
			m_TargetY = 0;
		}
	}

	public static string AddOrdinal(int num)
	{
		// Checks 11 to 13 first, so 111 gives "111th", 22 gives "22nd" and 101 gives "101st".
		switch(num % 100)
		{
			case 11:
			case 12:
			case 13:
				return num + "th";
		}
		
		switch(num % 10)
		{
			case 1:
				return num + "st";
			case 2:
				return num + "nd";
			case 3:
				return num + "rd";
			default:
				return num + "th";
		}
	}
	
	void LoadShopData() {
		if (m_IsLeaderboard) {
			m_ShopObjectData = new List<ShopObjectData>();
			for (int i = 0; i < m_LeaderboardEntries.Count; i++) {
				ShopObjectData sod = new ShopObjectData();
				sod.objectName = m_LeaderboardEntries[i].playerName;
				// The score goes into cost, so rows show it through the cost label.
				sod.cost = m_LeaderboardEntries[i].score;
				sod.objectDescription = string.Empty;
				sod.horse = m_LeaderboardEntries[i].horseType;
				sod.showHorseHead = true;
				m_ShopObjectData.Add(sod);
			}
		} else {
			TextAsset textAsset = Resources.Load(m_SourceFile) as TextAsset;
			StringReader stringReader = new StringReader(textAsset.text);
			XmlSerializer serializer = new XmlSerializer(typeof(List<ShopObjectData>));
			m_ShopObjectData = serializer.Deserialize(stringReader) as List<ShopObjectData>;
		}
	}
	
	void Scroll(float amount) {
		m_TotalScroll -= amount * m_ScrollSpeedScalar;
		// Keeps the offset between 0 and (rows - visible) * spacing. For example, 10 rows, 3
		// visible and spacing 2 give a maximum of 14.
		m_TotalScroll = Mathf.Clamp(m_TotalScroll, 0, (m_ListObjects.Count - m_VisibleItems) * m_Spacing);
		Vector3 pos = m_InitialPosition;
		pos.y += m_TotalScroll;
		m_Transform.localPosition = pos;
	}
	
	void Update() {
		
		if (Input.GetMouseButton(0) && !GameController.SharedController.m_UnlockScreen.IsActive) {
			Vector2 mousePos = (Vector2) Input.mousePosition;
			float convertedY = 1.0f - (mousePos.y / Screen.height);
			// A drag starts only on the press frame inside the list area and continues while the
			// button is held. No drag runs while the unlock screen is up.
			if (m_DragActive || (Input.GetMouseButtonDown(0) && convertedY > m_ListMinY)) {
				if (!m_DragActive) {
					m_MousePositionLastFrame = mousePos;
					m_DragActive = true;
					m_ResidualSpeed = 0;
				}
				float amount = mousePos.y - m_MousePositionLastFrame.y;
				Scroll(amount);
				
				// A bigger jump replaces the speed outright. Otherwise the speed is low-pass
				// filtered, for example factor 0.8, speed 10 and amount 5 give 9.
				if (Mathf.Abs(amount) > Mathf.Abs(m_ResidualSpeed)) {
					m_ResidualSpeed = amount;
				} else {
					m_ResidualSpeed = m_ResidualSpeed * m_ResidualSpeedFilterFactor + amount * (1 - m_ResidualSpeedFilterFactor);
				}
				
				
				
				
				m_MousePositionLastFrame = mousePos;
			}
		} else {
			if (m_DragActive) {
				m_DragActive = false;
				// Rounds the offset to the nearest whole row.
				int idx = (int)Mathf.Round(m_TotalScroll / m_Spacing);
				m_TargetY = idx * m_Spacing;
			}
			
			
			if (m_ResidualScrollingEnabled) {
				if (m_ResidualSpeed != 0) {
					
					// Clamps the speed to ±50, then decays it linearly toward zero without
					// crossing it. For example, speed 20, rate 40 and a frame of 0.1 s give 16.
					m_ResidualSpeed = Mathf.Clamp(m_ResidualSpeed, -m_MaxResidualSpeed, m_MaxResidualSpeed);
					
					if (m_ResidualSpeed > 0) {
						m_ResidualSpeed = Mathf.Max(0, m_ResidualSpeed - Time.deltaTime * m_ResidualSpeedReleaseRate);
					} else {
						m_ResidualSpeed = Mathf.Min(0, m_ResidualSpeed + Time.deltaTime * m_ResidualSpeedReleaseRate);
					}
					Scroll(m_ResidualSpeed);
				}
			}
		}
	}
}
