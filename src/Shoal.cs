/*
 * Moves a group of child sprites across the camera view as one shoal, with a sine wobble on both
 * axes while each child circles its starting local position. After a random wait the shoal appears
 * half a screen width beyond the camera's right edge, re-randomised. It moves at a random speed
 * and goes inactive again once it is more than a screen width past either edge. Per-child data
 * sits in parallel lists indexed by child order.
 */
using UnityEngine;
using System.Collections.Generic;

public class Shoal : MonoBehaviour 
{
	public enum ShoalBehaviour
	{
		Follow,
		Move,
	}

	public float m_BaseXSpeed = 0.5f;
	public float m_RandomXSpeed = 1.0f;
	public float m_XOffsetScale = 5;

	public float m_BaseYSpeed = 2;
	public float m_RandomYSpeed = 2;
	public float m_YOffsetScale = 5;

	public float m_MaxXMovementSpeed = 50;

	public float m_RandomScale = 0;

	public float m_ChildRotationBaseSpeed = 1;
	public float m_ChildRotationRandomSpeed = 1;
	public float m_ChildAngleOffsetScale;

	public bool m_ReRandomize = false;

	public string[] m_ValidSpriteNames;
	/// <summary>
	/// IDs follow the order of m_ValidSpriteNames and are looked up in the first child's sprite
	/// collection, so every child must use that collection.
	/// </summary>
	List<int> m_ValidSpriteIDs = new List<int>();

	ShoalBehaviour m_ShoalBehaviour = ShoalBehaviour.Move;

	Camera m_Camera = null;
	Transform m_CameraTransform = null;
	Transform m_Transform = null;

	/// <summary>
	/// These lists are filled in Awake, one entry per child, so the child count must not change
	/// afterwards.
	/// </summary>
	List<tk2dSprite> m_ChildSprites = new List<tk2dSprite>();
	List<Vector3> m_InitialChildPositions = new List<Vector3>();
	List<Vector3> m_InitialChildScales = new List<Vector3>();
	List<float> m_ChildRotationAngles = new List<float>();
	List<float> m_ChildRotationScalars = new List<float>();

	Vector3 m_CenterPosition = Vector3.zero;

	float m_YFactor = 0;
	float m_XFactor = 0;
	float m_SpawnTime = 0;
	float m_MovementSpeed = 0;
	float m_Timer = 0;

	bool m_Active = false;

	void Awake()
	{
		m_Transform = transform;
		m_CenterPosition = m_Transform.localPosition;

		m_Camera = Camera.main;
		m_CameraTransform = m_Camera.transform;

		for (int i = 0; i < m_Transform.childCount; i++)
		{
			Transform child = m_Transform.GetChild(i);
			m_ChildSprites.Add(child.GetComponent<tk2dSprite>());
			m_InitialChildScales.Add(child.localScale);
			m_InitialChildPositions.Add(child.localPosition);
			m_ChildRotationAngles.Add(0);
			m_ChildRotationScalars.Add(1);
		}

		if (m_ChildSprites.Count > 0)
		{
			for (int i = 0; i < m_ValidSpriteNames.Length; i++)
			{
				m_ValidSpriteIDs.Add(m_ChildSprites[0].Collection.GetSpriteIdByName(m_ValidSpriteNames[i]));
			}
		}

		Randomize();
		SetInactive();
	}

	void Randomize()
	{
		for (int i = 0; i < m_Transform.childCount; i++)
		{
			Transform child = m_Transform.GetChild(i);
			// With m_RandomScale 0.3, each child gets 70% to 100% of its initial scale.
			child.localScale = m_InitialChildScales[i] * (1 - Random.Range(0f, m_RandomScale));

			// Picks a direction for each child's orbit, +1 or -1 at even odds.
			m_ChildRotationScalars[i] = Random.Range(0f, 1f) > 0.5f ? -1 : 1;

			if (m_ValidSpriteIDs.Count > 0)
			{
				m_ChildSprites[i].SwapSprite(m_ValidSpriteIDs[Random.Range(0, m_ValidSpriteIDs.Count)]);
			}
		}
	}

	void Update()
	{
		m_Timer += Time.deltaTime;

		float cameraHeight = 2.0f * m_Camera.orthographicSize;
		float cameraWidth = cameraHeight * m_Camera.aspect;

		float cameraMinX = 0;
		float cameraMaxX = 0;
		
		cameraMinX = m_CameraTransform.position.x - (cameraWidth * 0.5f);
		cameraMaxX = m_CameraTransform.position.x + (cameraWidth * 0.5f);

		// Both phases advance at their base speed plus a random extra, which gives an irregular
		// sine wobble of up to the offset scale.
		m_XFactor += (Time.deltaTime * m_BaseXSpeed) + (Time.deltaTime * m_RandomXSpeed * Random.Range(0f, 1f));
		m_YFactor += (Time.deltaTime * m_BaseYSpeed) + (Time.deltaTime * m_RandomYSpeed * Random.Range(0f, 1f));

		float factorX = Mathf.Sin(m_XFactor) * m_XOffsetScale;
		float factorY = Mathf.Sin(m_YFactor) * m_YOffsetScale;
		
		if (!m_Active)
		{		
			if (m_Timer > m_SpawnTime)
			{
				m_Active = true;
				// Spawns half a screen width beyond the camera's right edge.
				m_CenterPosition.x = cameraMaxX + (cameraWidth * 0.5f);
				Randomize();
			}
		}
		else
		{
			switch (m_ShoalBehaviour)
			{
			case ShoalBehaviour.Move:
				m_CenterPosition.x += (m_MovementSpeed * Time.deltaTime);
				break;
			}
		}

		Vector3 finalPosition = m_CenterPosition + new Vector3(factorX, factorY, 0);
		
		transform.position = finalPosition;

		// A shoal more than one full screen width beyond either camera edge is reset to a new wait
		// and speed.
		if (transform.position.x < cameraMinX - cameraWidth || transform.position.x > cameraMaxX + cameraWidth)
		{
			SetInactive();
		}

		for (int i = 0; i < m_InitialChildPositions.Count; i++)
		{
			m_ChildRotationAngles[i] += (m_ChildRotationScalars[i] * ((Time.deltaTime * m_ChildRotationBaseSpeed) + (Time.deltaTime * m_ChildRotationRandomSpeed * Random.Range(0f, 1f))));
			
			// Each child circles its initial local position on a circle of radius
			// m_ChildAngleOffsetScale.
			Vector3 offset = MathHelpers.RotateZ(new Vector3(0, 1, 0), m_ChildRotationAngles[i]) * m_ChildAngleOffsetScale;

			m_Transform.GetChild(i).localPosition = m_InitialChildPositions[i] + offset;
		}

		// Setting this in the Inspector re-randomises the shoal once, and it then clears itself.
		if (m_ReRandomize)
		{
			Randomize();
			m_ReRandomize = false;
		}
	}

	void SetInactive()
	{
		// The time is compared with m_Timer, which restarts here, so the respawn waits 5 to 8 s.
		m_Timer = 0;
		m_SpawnTime = 5 + (3 * Random.Range(0f, 1f));
		// Speed falls in -max..0; with a max of 50 and a roll of 0.4 it is -30. A negative speed
		// turns the shoal 180 degrees about Y.
		m_MovementSpeed = -m_MaxXMovementSpeed + (m_MaxXMovementSpeed * Random.Range(0f, 1f));
		m_Active = false;
		transform.rotation = Quaternion.Euler(0, m_MovementSpeed < 0f ? 180.0f : 0.0f, 0);
	}

}
