/*
 * When enabled, it may take a mine from the object pool based on the current difficulty and move
 * it to the tentacle. Each frame it then drags the mine's rigidbody to the tentacle's position
 * with zero rotation. On disable the mine goes back to the pool.
 */
using UnityEngine;

public class Tentacle : MonoBehaviour 
{
	void Awake ()
	{
		m_Transform = transform;
	}

	static int sm_MonkeyMineObjectHash = "MonkeyMine".GetHashCode();

	Rigidbody2D m_BombRigidBody;
	Transform m_BombTransform;

	void OnEnable()
	{
		float bombChance = 0;

		switch (GameController.SharedController.CurrentDifficulty)
		{
		case GameController.DifficultyType.Easy:
			bombChance = 0f;
			break;
		case GameController.DifficultyType.Normal:
			bombChance = 0.25f;
			break;
		case GameController.DifficultyType.Hard:
			bombChance = 0.75f;
			break;
		// Any other difficulty always gets a mine.
		default:
			bombChance = 1.0f;
			break;
		}

		if (Random.Range(0f, 1f) < bombChance)
		{
			m_BombTransform = ObjectPool.sm_ObjectPool.GetFreeObject(sm_MonkeyMineObjectHash);
			if (m_BombTransform)
			{
				m_BombRigidBody = m_BombTransform.GetComponent<Rigidbody2D>();

				// The mine is unparented and placed at the tentacle; Update then keeps it there
				// through physics moves.
				m_BombTransform.parent = null;
				m_BombTransform.position = m_Transform.position;
				
				m_BombTransform.gameObject.SetActive(true);
			}
		}
	}

	void OnDisable()
	{
		if (m_BombTransform)
		{
			ObjectPool.sm_ObjectPool.ReturnPooledObject(sm_MonkeyMineObjectHash, m_BombTransform);
			m_BombTransform = null;
		}
		m_BombRigidBody = null;
	}

	void Update ()
	{
		if (m_BombRigidBody)
		{
			m_BombRigidBody.MovePosition(m_Transform.position);
			m_BombRigidBody.MoveRotation(0);
		}
	}

	Transform m_Transform;
}
