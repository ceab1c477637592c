/*
 * Spins a wheel of text spokes that settles on the spoke matching the current difficulty, and
 * fades the spokes by depth. Awake adds each child's text to the static spoke list. OnEnable
 * resets the spin, stores a new best difficulty on game over and picks the target spoke. Update
 * waits m_Delay, adds one spin impulse and keeps turning until the force decays to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class RouletteWheel : MonoBehaviour
{
	/// <summary>
	/// Static, so spokes from every wheel instance share one list; a destroyed wheel takes its own
	/// out.
	/// </summary>
	public static List<RouletteSpoke> m_RouletteSpokes = new List<RouletteSpoke>();
	public struct RouletteSpoke
	{
		public Transform m_Transform;
		public tk2dTextMesh m_Text;
	}

	private Transform m_Transform;
	public float m_Delay;
	public bool m_AddForce;
	public float m_SpinForce;
	public float m_Deceleration;
	private float m_CurrentAngle;
	private float m_CurrentForce;
	private float m_CurrentDelay;
	private float m_AudioTimer;
	private float m_BaseAngleDiff;
	private int m_TargetSpoke;
	public float m_AlphaDist = 0.1f;
	
	void Awake()
	{
		m_Transform = transform;
		RouletteSpoke spoke;
		for(int i = 0; i < m_Transform.childCount; i++)
		{
			spoke.m_Text = m_Transform.GetChild(i).GetChild(0).GetComponent<tk2dTextMesh>();
			spoke.m_Transform = spoke.m_Text.transform;
			m_RouletteSpokes.Add(spoke);
		}
		
	}
	
	void OnDestroy()
	{
		for(int i = 0; i < m_Transform.childCount; i++)
		{
			tk2dTextMesh text = m_Transform.GetChild(i).GetChild(0).GetComponent<tk2dTextMesh>();
			m_RouletteSpokes.RemoveAll(spoke => spoke.m_Text == text);
		}
	}
	
	void OnEnable()
	{
		m_CurrentAngle = 0.0f;
		m_BaseAngleDiff = 0.0f;
		m_AudioTimer = 0.0f;
		m_CurrentDelay = m_Delay;
		UpdateAngle(0);

		int difficulty = GameController.SharedController.CurrentDifficulty;

		// this only triggers on the game over screen, so set their best difficulty if low
		if (GameController.CurrentGameState == GameController.GameState.GameOver)
		{
			// The top spoke counts only if the horse finished the game. The stored best defaults
			// to -1, so any first result counts as new.
			if(difficulty >= m_RouletteSpokes.Count - 1 && !GameController.SharedController.PlayerHorse.m_HasFinishedGame)
			{
				difficulty--;
			}
			if(difficulty > PlayerPrefs.GetInt("BestDifficulty", -1))
			{
				PlayerPrefs.SetInt("BestDifficulty", difficulty);
				GameController.SharedController.ShowNewIcon();
				PlayerPrefs.Save();
			}
		}

		m_TargetSpoke = Mathf.Clamp(difficulty, 0, 7);
	}
	
	void UpdateAlpha()
	{
		foreach(RouletteSpoke spoke in m_RouletteSpokes)
		{
			float delta = (spoke.m_Transform.position.z - m_Transform.position.z + 1.0f) / 2.0f;
			// Alpha falls linearly to zero as delta reaches m_AlphaDist. With 0.1, a delta of 0.05
			// gives alpha 0.5, tinted halfway from red to white.
			float alpha = Mathf.Clamp01(1.0f - (delta / m_AlphaDist));
			Color32 start = new Color(1.0f, 0.4117647f, 0.4117647f);
            Color32 col = (Color32)Color.Lerp(start, Color.white, 1.0f - alpha);
			col.a = (byte)(alpha * 255.0f);
			spoke.m_Text.color = col;
		}
	}
	
	void UpdateAngle(float timeScale = 1)
	{
		if(m_BaseAngleDiff < m_TargetSpoke)
		{
			// Each full-speed frame adds 4/deltaTime, about 240 at 60 fps, so the offset reaches
			// the target in one step. The timeScale 0 call from OnEnable leaves it at zero.
			m_BaseAngleDiff = Mathf.Clamp(m_BaseAngleDiff + 4/Time.deltaTime * timeScale, 0.0f, m_TargetSpoke);
		}
		m_CurrentAngle += m_CurrentForce * (Time.deltaTime * timeScale);
		// Spokes sit 45 degrees apart, so target spoke 3 turns the wheel by -135 degrees plus the
		// spin angle.
		m_Transform.localEulerAngles = new Vector3(-m_CurrentAngle - 45.0f * m_BaseAngleDiff, 0.0f, 0.0f);
		UpdateAlpha();
		m_CurrentForce = Mathf.Max(0.0f, m_CurrentForce - m_Deceleration * (Time.deltaTime * timeScale));
	}
	
	void Update()
	{
		if (m_CurrentDelay > 0.0f)
		{
			m_CurrentDelay -= Time.deltaTime;
			if (m_CurrentDelay <= 0.0f)
			{
				m_AddForce = true;
			}
		}
		if (m_AddForce)
		{
			m_CurrentForce += m_SpinForce;
			m_AddForce = false;
		}
		if (m_CurrentForce > 0.0f)
		{
			UpdateAngle();
			UpdateAudio();
		}
	}
	
	void UpdateAudio()
	{
		m_AudioTimer += Time.deltaTime;
		const float timerPeriod = 1.0f; 
		if (m_AudioTimer > timerPeriod)
		{
			m_AudioTimer = 0;
		}
	}
}
