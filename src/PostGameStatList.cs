/*
 * Builds a vertically scrolling list of stat rows from an XML resource and, on the post-game
 * screen, plays the rows one by one while keeping a coin tally. Awake loads the list data, creates
 * one row per entry and gives each row this list as its parent. OnEnable resets the tally and arms
 * a timed sequence. Update advances that sequence, starting each row's ApplyScore coroutine in
 * turn and showing the restart button after the last row. Update also handles drag scrolling, with
 * a filtered residual speed that keeps the list coasting after release. IncrementScore updates the
 * tally, forwards coins to the game controller and saves when given the final amount.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

public class PostGameStatList : MonoBehaviour
{
	public GameObject m_ListItemPrefab;
	public float m_Spacing;
	public float m_InitialApplyDelay = 1;
	public float m_ObjectScale = 1;
	public float m_ObjectScale43;
	public float m_ObjectSpacing43;
	public float m_ScrollSpeedScalar = 1;
	public Vector3 m_43Offset;
	public float m_ItemScaleSpeed = 1;
	public float m_ItemScaleSize = 0.2f;
	public float m_ItemScaleDelay = 2;
	public Color32 m_ItemScaleColor = Color.red;
	public string m_SourceFile;
	public GameObject m_RestartButton;
	public bool m_IsPostGameScreen = true;
	public tk2dTextMesh m_CoinTally;
	public ParticleSystem m_Particles;
	
	public bool m_ResidualScrollingEnabled;
	public float m_ResidualSpeed;
	public float m_ResidualSpeedFilterFactor;
	public float m_ResidualSpeedReleaseRate;
	/// <summary>
	/// Limit on the residual speed, in scroll units per frame, applied before each coasting step.
	/// </summary>
	private float m_MaxResidualSpeed = 50;
	
	private Transform m_Transform;
	private List<PostGameStatData> m_PostGameStatData = new List<PostGameStatData>();
	private List<Transform> m_ListObjects = new List<Transform>();
	private List<PostGameStat> m_StatComponents = new List<PostGameStat>();
	private Vector2 m_MousePositionLastFrame;
	private Vector3 m_InitialPosition;
	private float m_TotalScroll;
	private float m_TargetY;
	/// <summary>
	/// Index of the last row whose scoring was started, or -1 before the first row.
	/// </summary>
	private int m_ApplyIndex;
	private float m_ApplyTimer;
	private int m_CoinTotal;
	private bool m_DragActive;
	public bool m_ApplySequenceActive;
	
	void Awake()
	{
		m_Transform = transform;
		m_InitialPosition = m_Transform.localPosition;
		
		// The 4:3 overrides apply only when a positive 4:3 scale is set. The offset is added to
		// the stored resting position, so later scrolling is measured from the shifted origin.
		if (GameController.Is43Mode() && m_ObjectScale43 > 0.0f)
		{
			m_ObjectScale = m_ObjectScale43;
			m_Spacing = m_ObjectSpacing43;
			m_InitialPosition += m_43Offset;
			m_Transform.localPosition = m_InitialPosition;
		}
		
		LoadStatData();
		
		for (int i = 0; i < m_PostGameStatData.Count; i++)
		{
			var go = Instantiate(m_ListItemPrefab) as GameObject;
			Transform listObjectTransform = go.transform;
			listObjectTransform.parent = this.transform;
			var pos = Vector3.zero;
			// Rows stack downward from the list origin; for example, spacing 2 puts row 3 at y =
			// -6.
			pos.y = -i * m_Spacing;
			listObjectTransform.localPosition = pos;
			listObjectTransform.localScale = new Vector3(m_ObjectScale, m_ObjectScale, 1.0f);
			// Init comes first, so the row's OnEnable computes the value of its own stat.
			go.GetComponent<PostGameStat>().Init(m_PostGameStatData[i]);
			go.SetActive(true);
			m_ListObjects.Add(listObjectTransform);
			
			var postGameStat = listObjectTransform.GetComponent<PostGameStat>();
			m_StatComponents.Add(postGameStat);
			postGameStat.m_ParentList = this;
		}
	}

	void LoadStatData()
	{
		// m_SourceFile is a Resources path to a text asset holding an XML list of
		// PostGameStatData. The result replaces the empty list created with the object.
		var asset = Resources.Load(m_SourceFile) as TextAsset;
		var reader = new StringReader(asset.text);
		var serializer = new XmlSerializer(typeof(List<PostGameStatData>));
		m_PostGameStatData = serializer.Deserialize(reader) as List<PostGameStatData>;
	}
	
	void OnEnable()
	{
		if (m_IsPostGameScreen)
		{
			m_CoinTotal = 0;
			// Passing zero resets the tally text to 0 and adds no coins or save.
			IncrementScore(0, false);
			m_ApplySequenceActive = true;
			m_ApplyIndex = -1;
			// Because the timer starts negative, the first row waits m_InitialApplyDelay plus
			// m_ItemScaleDelay seconds.
			m_ApplyTimer = -m_InitialApplyDelay;
			m_RestartButton.SetActive(false);
		}
	}
	
	void Scroll(float amount)
	{
		const int numAtTop = 3;
		m_TotalScroll += amount * m_ScrollSpeedScalar;
		// Scrolling stops once three rows are left at the top. For example, 10 rows at spacing 2
		// allow at most 14 units.
		m_TotalScroll = Mathf.Clamp(m_TotalScroll, 0, (m_ListObjects.Count - numAtTop) * m_Spacing);
		var newPos = m_InitialPosition;
		newPos.y += m_TotalScroll;
		m_Transform.localPosition = newPos;
	}
	
	void Update()
	{
		if (Input.GetMouseButton(0))
		{
			var mousePos = (Vector2)Input.mousePosition;
			if (!m_DragActive)
			{
				m_MousePositionLastFrame = mousePos;
				m_DragActive = true;
			}
			
			// The first frame of a drag scrolls zero, because the last position was just set to
			// the current one.
			var amountScrolled = (mousePos.y - m_MousePositionLastFrame.y);
			Scroll(amountScrolled);
			
			// A faster move replaces the residual speed outright. A slower one is blended in: with
			// factor 0.8, residual 10 and move 5, the result is 10*0.8 + 5*0.2 = 9.
			if (Mathf.Abs(amountScrolled) > Mathf.Abs(m_ResidualSpeed))
				m_ResidualSpeed = amountScrolled;
			else
				m_ResidualSpeed = (m_ResidualSpeed * m_ResidualSpeedFilterFactor)
					+ (amountScrolled * (1.0f - m_ResidualSpeedFilterFactor));
			
			m_MousePositionLastFrame = mousePos;
		}
		else
		{
			if (m_DragActive)
			{
				//snap to closest
				m_DragActive = false;
				// Rounds to the nearest row boundary: scroll 7.4 at spacing 2 gives 3.7, which
				// rounds to 4, so m_TargetY is 8.
				var scroll = Mathf.Round(m_TotalScroll / m_Spacing);
				m_TargetY = scroll * m_Spacing;
			}
			if (m_ResidualScrollingEnabled && m_ResidualSpeed != 0)
			{
				m_ResidualSpeed = Mathf.Clamp(m_ResidualSpeed, -m_MaxResidualSpeed, m_MaxResidualSpeed);
				// The speed moves toward zero by m_ResidualSpeedReleaseRate per second and never
				// crosses zero, so coasting stops on its own.
				if (m_ResidualSpeed > 0)
					m_ResidualSpeed = Mathf.Max(0, m_ResidualSpeed - Time.deltaTime * m_ResidualSpeedReleaseRate);
				else
					m_ResidualSpeed = Mathf.Min(0, m_ResidualSpeed + Time.deltaTime * m_ResidualSpeedReleaseRate);
				Scroll(m_ResidualSpeed);
			}
			
		}
		
		if (m_ApplySequenceActive)
		{
			m_ApplyTimer += Time.deltaTime;
			if (m_ApplyTimer > m_ItemScaleDelay)
			{
				m_ApplyIndex++;
				// The index passes the last row one delay after that row started, so the restart
				// button appears only then.
				if (m_ApplyIndex >= m_ListObjects.Count)
				{
					m_RestartButton.SetActive(true);
					m_RestartButton.GetComponent<UIAnchor>().GameStateChange();
					m_ApplySequenceActive = false;
				}
				if (m_ApplyIndex < m_ListObjects.Count)
				{
					m_StatComponents[m_ApplyIndex].m_ItemScaleColor = m_ItemScaleColor;
					m_StatComponents[m_ApplyIndex].m_ItemScaleSize = m_ItemScaleSize;
					m_StatComponents[m_ApplyIndex].m_ItemScaleSpeed = m_ItemScaleSpeed;
					// Each row gets this list's scale colour, size and speed just before its
					// coroutine starts, and the coroutine receives the row's own index.
					m_StatComponents[m_ApplyIndex].StartCoroutine("ApplyScore", m_ApplyIndex);
					m_ApplyTimer = 0.0f;
				}
			}
		}
	}
	
	/// <summary>
	/// Every call forwards the amount to the game controller. Only a call with isFinalAmount saves
	/// the game and reports the list's accumulated total.
	/// </summary>
	public void IncrementScore(int amount, bool isFinalAmount)
	{
		m_CoinTotal += amount;
		m_CoinTally.text = m_CoinTotal.ToString();
		GameController.SharedController.AddCoins(amount);
		if (isFinalAmount)
		{
			GameController.SharedController.SaveGame();
			GameController.SharedController.ReportScore(m_CoinTotal);
		}
	}
}
