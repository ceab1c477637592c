/*
 * Plain record tying a GameObject to its pool, transform, rigidbody and flags.
 */
using UnityEngine;

public class LevelObjectInstance
{
	public LevelObjectPool m_LevelObjectPool;
	public GameObject m_GameObject;
	public Transform m_Transform;
	public Rigidbody2D m_RigidBody;
	public bool m_IsCoins;
	public bool m_ManualCleanup;
}
