/*
 * Animates a progress bar and a player-head marker toward a fill level derived from the current
 * difficulty. OnEnable works out the target and places the head at the start. After m_Delay
 * seconds, Update advances the fill each frame, and UpdatePosition writes it to the material and
 * moves the head.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
	public tk2dSprite m_PlayerHead;
	public tk2dSprite m_DestinationHead;
	public float m_MovementSpeed;
	public float m_Offset;
	public float m_MinOffset;
	public float m_MaxOffset;
	public float m_Delay;
	private Material m_Material;
	private Bounds m_Bounds;
	private Transform m_Transform;
	private float m_Progress;
	private float m_Timer;
	private float m_TargetProgress;
	
	void Awake()
	{
		m_Transform = transform;
		m_Material = renderer.sharedMaterial;
	}
	
	void OnEnable()
	{
		m_Bounds = renderer.bounds;
		m_Progress = 0.0f;
		m_Timer = 0.0f;
		
		float diff = GameController.SharedController.CurrentDifficulty;
		// The bonus is the part of 35 seconds remaining until LastDifficultySwitchTime, clamped to
		// [0, 1]. For example, difficulty 4 with the switch 17.5 s ahead gives 4.5, and 4.5 / 8 =
		// 0.5625.
		diff += (Mathf.Clamp01((GameController.SharedController.LastDifficultySwitchTime - Time.time) / 35.0f));
		
		float progress = Mathf.Clamp01(diff / 8.0f);
		if (GameController.SharedController.PlayerHorse && GameController.SharedController.PlayerHorse.m_HasFinishedGame)
		{
			progress = 1.0f;
		}
		m_PlayerHead.SetSprite(m_PlayerHead.Collection.GetSpriteIdByName("shopHead" + GameController.SharedController.SelectedHorse));
		m_DestinationHead.gameObject.SetActive(GameController.SharedController.SelectedHorse != GameController.HorseType.Una);
		
		m_TargetProgress = progress;
		// Speed scales with the target, so any fill takes 2.4 seconds.
		m_MovementSpeed = m_TargetProgress / 2.4f;
		UpdatePosition(0);
	}
	
	void UpdatePosition(float timeScale)
	{
		m_Progress = Mathf.Clamp(m_Progress + Time.deltaTime * timeScale * m_MovementSpeed, 0, m_TargetProgress);
		m_Material.SetFloat("_XLerp", m_Progress);
		Vector3 pos = m_PlayerHead.transform.position;
		pos.x = Mathf.Clamp(m_Bounds.min.x + (m_Bounds.max.x - m_Bounds.min.x) * m_Progress + m_Offset, m_MinOffset, m_MaxOffset);
		m_PlayerHead.transform.position = pos;
	}
	
	void Update()
	{
		m_Timer += Time.deltaTime;
		if (m_Timer > m_Delay)
		{
			UpdatePosition(1);
		}
	}
}
