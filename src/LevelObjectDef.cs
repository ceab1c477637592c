/*
 * Plain data record for one object, with its pool, coin data, position, rotation, scale, sorting
 * settings and dynamic flag.
 */
using UnityEngine;

public class LevelObjectDef
{
	public LevelObjectPool m_PrefabPool;
	public bool m_IsCoins;
	public string m_CoinString;
	public Vector3 m_Position;
	public Vector3 m_RandomizedPosition;
	public Vector3 m_Rotation;
	public Vector3 m_Scale;
	public int m_SortingLayer;
	public int m_SortingOrder;
	public bool m_IsDynamic;
}
