/*
 * Shows the current stage on a sign, as CurrentDifficulty + 1, so difficulty 0 reads "1". The sign
 * wobbles once when the player's rigidbody enters its trigger, if wobbles are enabled. The wobble
 * rotates the sign around the z rotation captured in OnEnable, by the oscillator's offset. Setting
 * m_ForceWobble starts a wobble without the trigger checks.
 */
using UnityEngine;
using System.Collections;

public class StageCounter : MonoBehaviour
{
	public tk2dTextMesh m_StageMesh;
	public Oscillator m_Oscillator;
	public bool m_ForceWobble;

	Collider2D m_Collider;
	Transform m_Transform;
	private float m_InitialRotation;
	private bool m_HasWobbled;

	void Awake()
	{
		m_Transform = transform;
		m_Collider = collider2D;
	}

	void OnEnable()
	{
		if(GameController.SharedController)
		{
			m_StageMesh.text = (GameController.SharedController.CurrentDifficulty + 1).ToString();
		}
		m_InitialRotation = m_Transform.localEulerAngles.z;
		m_HasWobbled = false;
		m_Collider.enabled = true;
	}

	private IEnumerator UpdateWobble()
	{
		m_Oscillator.Active = true;
		// This method never clears Active, so the loop keeps running until the Oscillator clears
		// it.
		while(m_Oscillator.Active)
		{
			m_Oscillator.Update(Time.deltaTime);
			m_Transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_InitialRotation + m_Oscillator.Offset);
			yield return null;
		}
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		if(!m_HasWobbled && GameController.SharedController.WobblesEnabled && collision.rigidbody2D == GameController.SharedController.PlayerRigidBody)
		{
			m_Oscillator.m_Active = true;
			StartCoroutine("UpdateWobble");
			m_HasWobbled = true;
			m_Collider.enabled = false;
			SFXManager.SharedManager.PlaySFX(ref SFXManager.SharedManager.m_SignWobble);
		}
	}

	void Update()
	{
		if(m_ForceWobble)
		{
			StartCoroutine("UpdateWobble");
			m_ForceWobble = false;
        }
    }
}
