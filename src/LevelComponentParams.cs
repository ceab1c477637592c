using UnityEngine;

public class LevelComponentParams : MonoBehaviour
{
	// Expected components in level component type order
	public enum ComponentType
	{
		Collectable,
		Obstacle,
		Island,
		Transition,
		EndGame,
		EndGamePrepare,
		Max
	}

	public ComponentType	m_ComponentType;
	public int				m_Difficulty;
	public int				m_MaxDifficulty;

	public GameController.AreaType[]	m_ValidAreaTypes;

	public float 	m_BombProbability;
	public float 	m_BirdTriggerCoords;
	public int 		m_MinBirds;
	public int 		m_MaxBirds;
	public float	m_BirdSpawnTimeMin = 0.05f;
	public float 	m_BirdSpawnTimeMax = 0.3f;
	public float	m_MonkeyShipTime;
	public MonkeyShip.BoatType m_MonkeyShipType;
	
	// Override the width of the component as it's loaded?
	public float m_WidthLoadScale; 
	
	// Bird trigger valid
	public bool m_BirdTriggerValid;
	
	// Should the level component manager ignore this?
	public bool m_Ignore;
	
	// What is the minimum width of the level component?
	public float m_MinWidth;
	
	public RandomizedObjectPosition[] m_RandomizedObjects;

	/// <summary>
	/// Combines the renderers of children and grandchildren only, not this object's own renderer.
	/// Without any renderers the result is a zero box at the origin, widened to m_MinWidth.
	/// </summary>
	public Bounds GenerateBounds()
	{
		Bounds bounds = new Bounds();
		bool enclosed = false;
		
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			
			Renderer renderer = child.renderer;
			if (renderer != null)
			{
				if (!enclosed)
				{
					// Builds the first box from the renderer's own bounds.
					bounds = renderer.bounds;
					enclosed = true;
				}
				else
				{
					bounds.Encapsulate(renderer.bounds);
				}
			}
			
			for (int j = 0; j < child.childCount; j++)
			{
				Renderer childRenderer = child.GetChild(j).renderer;
				if (childRenderer != null)
				{
					if (!enclosed)
					{
						bounds = childRenderer.bounds;
						enclosed = true;
					}
					else
					{
						bounds.Encapsulate(childRenderer.bounds);
					}
				}
			}
		}

		if( bounds.size.x < m_MinWidth )
		{
			// Expand grows the size by the given amount, so the width becomes exactly m_MinWidth
			// around the same centre.
			bounds.Expand( new Vector3( m_MinWidth - bounds.size.x, 0, 0 ) );
		}
		
		return bounds;
	}
	
	void OnDrawGizmosSelected()
	{
		Bounds bounds = GenerateBounds();
		Gizmos.DrawWireCube(bounds.center, bounds.size);
		
		foreach (RandomizedObjectPosition r in m_RandomizedObjects)
		{
			if (r.m_Object)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawWireCube(r.m_Object.transform.position, r.m_Bounds);
			}
		}
	}
}
