/*
 * Wobbles a bush mesh once per enable when the player's rigid body enters its trigger and wobbles
 * are enabled. It first plays a rustle sound panned by the bush's x position. A coroutine then
 * shifts the two top vertices sideways by the oscillator offset each frame until the oscillator
 * stops. The collider is switched off after the hit and back on in OnEnable.
 */
using UnityEngine;
using System.Collections;

public class Bush : MonoBehaviour
{
	public Oscillator m_Oscillator;	
	
	Transform m_Transform;
	Collider2D m_Collider;
	MeshFilter m_MeshFilter;
	Mesh m_Mesh;
	Vector3 m_TopLeft;
	Vector3 m_TopRight;
	Vector3[] m_Vertices;
	
	bool m_HasWobbled = false;
	
	void Awake()
	{
		m_MeshFilter = GetComponent<MeshFilter>();
		// Edits go to the shared mesh asset, so every renderer using that same mesh shows the
		// wobble.
		m_Mesh = m_MeshFilter.sharedMesh;
		m_Mesh.MarkDynamic();
		
		m_Vertices = m_Mesh.vertices;
		
		// Indices 2 and 3 are treated as the top edge. Their rest positions are saved so each
		// frame offsets from rest instead of accumulating.
		m_TopLeft = m_Vertices[2];
		m_TopRight = m_Vertices[3];
		
		m_Collider = collider2D;
		m_Transform = transform;
	}
	
	IEnumerator UpdateWobble()
	{
		while(m_Oscillator.Active)
		{
			m_Oscillator.Update(Time.deltaTime);

			float xOffset = m_Oscillator.Offset;
			
			 m_Vertices[2] = m_TopLeft + new Vector3(xOffset, 0.0f, 0.0f);
			 m_Vertices[3] = m_TopRight + new Vector3(xOffset, 0.0f, 0.0f);

			 m_Mesh.vertices = m_Vertices;
			
			yield return null;
		}
	}
	
	
	void OnTriggerEnter2D(Collider2D collision)
	{
		
		if(!m_HasWobbled 
			&& GameController.SharedController.WobblesEnabled
			&& collision.rigidbody2D == GameController.SharedController.PlayerRigidBody)
		{		

				SFXManager.SharedManager.m_BushRustleSound.Play(SFXManager.SharedManager.SFXVolume, GameController.SharedController.CalculateSoundPan(m_Transform.position.x));
				m_Oscillator.m_Active = true;
				StartCoroutine("UpdateWobble");
				m_HasWobbled = true;
				// With the trigger off, no second hit can restart the wobble before the next
				// enable.
				m_Collider.enabled = false;

		}
	}
	
	
	void OnEnable()
	{
		m_HasWobbled = false;
		m_Collider.enabled = true;
	}
}
