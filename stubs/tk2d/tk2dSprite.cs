// Stand-in for the 2D Toolkit sprite library (tk2d): sprites and collections keep their state
// (collection, sprite id, colour, scale); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named list of sprites; a sprite's id is its place in the list.
/// </summary>
public class tk2dSpriteCollectionData : Object
{
	private readonly List<string> m_SpriteNames;

	/// <summary>
	/// The collection a sprite gets until one is set; the start fills it.
	/// </summary>
	public static tk2dSpriteCollectionData sm_Default = new tk2dSpriteCollectionData("Default", new string[0]);

	public tk2dSpriteCollectionData(string name, IEnumerable<string> spriteNames)
	{
		this.name = name;
		m_SpriteNames = new List<string>(spriteNames);
	}

	public int GetSpriteIdByName(string name) { return m_SpriteNames.IndexOf(name); }

	internal tk2dSpriteDefinition GetDefinition(int spriteId)
	{
		tk2dSpriteDefinition definition = new tk2dSpriteDefinition();
		definition.name = spriteId >= 0 && spriteId < m_SpriteNames.Count ? m_SpriteNames[spriteId] : "";
		return definition;
	}
}

public class tk2dSpriteDefinition
{
	public string name;
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dSprite : MonoBehaviour
{
	private tk2dSpriteCollectionData m_Collection;
	private int m_SpriteId;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;
	public bool FlipX;

	public tk2dSpriteCollectionData Collection
	{
		get
		{
			if (m_Collection == null)
			{
				m_Collection = tk2dSpriteCollectionData.sm_Default;
			}
			return m_Collection;
		}
	}

	public int spriteId { get { return m_SpriteId; } }
	public tk2dSpriteDefinition CurrentSprite { get { return Collection.GetDefinition(m_SpriteId); } }

	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	public void SetSprite(int spriteId) { m_SpriteId = spriteId; }
	public void SwapSprite(int spriteId) { m_SpriteId = spriteId; }
	public void SetSprite(string spriteName) { SetSprite(Collection, spriteName); }

	public void SetSprite(tk2dSpriteCollectionData collection, int spriteId)
	{
		m_Collection = collection;
		m_SpriteId = spriteId;
	}

	public void SetSprite(tk2dSpriteCollectionData collection, string spriteName)
	{
		int id = collection.GetSpriteIdByName(spriteName);
		if (id < 0)
		{
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
			return;
		}
		SetSprite(collection, id);
	}

	/// <summary>
	/// The sprite's box in local space: a unit quad by its scale.
	/// </summary>
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 0f));
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	/// <summary>
	/// Plays the clip from a point in it; nothing is animated here.
	/// </summary>
	public void PlayFrom(float clipStartTime) { }

	public void StopAndResetFrame() { }
}
