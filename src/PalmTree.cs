/*
 * Bends a palm tree mesh each frame by shifting vertices sideways by a combined sway, wobble and
 * base-angle offset, scaled by a power of each vertex's normalized height. The leaf node, its
 * leaves and any coconut, bird and monkey joints move to follow the bent shape. Sway advances only
 * while wobbles are enabled. The wobble oscillator is switched on once per enable when the
 * player's body enters the trigger. Awake caches rest vertices and joint offsets, Start derives
 * the height scale, and OnEnable snaps joints to their bent positions.
 */
using UnityEngine;
using System.Collections.Generic;

public class PalmTree : MonoBehaviour 
{
	public Oscillator m_SwayOscillator;
	public Oscillator m_WobbleOscillator;
	
	public float m_HeightSquashFactor;
	public float m_LeafNodeAngleScalar = 1.0f;
	public Transform m_LeafNode;
	public PhysicsObjectJoint m_MonkeyJoint;

	public PhysicsObjectJoint m_CoconutJoint1;
	public PhysicsObjectJoint m_CoconutJoint2;	
	public PhysicsObjectJoint m_BirdJoint;
	
	public float m_BaseAngle;
	public bool m_ForceWobble = false;
	
	class Leaf
	{
		public Transform m_Leaf;
		public Vector3 m_InitialRotation;
		/// <summary>
		/// Each leaf gets its own Oscillator instance, stepped in Update.
		/// </summary>
		public Oscillator m_Oscillator = new Oscillator(2.0f, 1.0f, -1f, true, true);
	}
	
	Transform m_Transform;
	MeshFilter m_MeshFilter;
	List<Leaf> m_Leaves; 
	/// <summary>
	/// Rest pose. Every rebuild starts from these, so offsets never accumulate.
	/// </summary>
	Vector3[] m_OriginalVertices;
	/// <summary>
	/// Reused buffer written on each rebuild and assigned back to the mesh.
	/// </summary>
	Vector3[] m_CurrentVertices;
	Collider2D m_Collider;
	/// <summary>
	/// Set in Start. It maps a vertex height above the bounds minimum into 0 to 1. For example, a
	/// mesh height of 4 gives 0.25.
	/// </summary>
	float m_InverseMeshHeight;
	bool m_HasWobbled = false;
	Bounds m_SpriteBounds;
	
	Vector3 m_BirdJointOffset;
	Vector3 m_CoconutJointOffset1;
	Vector3 m_CoconutJointOffset2;
	/// <summary>
	/// Last frame's total offset, used to skip rebuilding when nothing changed.
	/// </summary>
	float m_PrevOffset;
	
	#region AWAKE/START

	void Awake()
	{
		m_MeshFilter = GetComponent<MeshFilter>();
		// Reading mesh gives this object its own copy of the mesh asset, which it then bends
		// alone.
		m_OriginalVertices = new Vector3[m_MeshFilter.mesh.vertexCount];
		m_CurrentVertices = new Vector3[m_MeshFilter.sharedMesh.vertexCount];
		
		m_MeshFilter.sharedMesh.vertices.CopyTo(m_OriginalVertices, 0);
		m_MeshFilter.sharedMesh.vertices.CopyTo(m_CurrentVertices, 0);
		
		//collider need to mark trigger as true!
		m_Collider = collider2D;
		m_Transform = transform;
		
		if(m_BirdJoint)
		{
			// The offset is read before reparenting. Later code applies it as a point in the leaf
			// node's space.
			m_BirdJointOffset = m_BirdJoint.transform.localPosition;
			m_BirdJoint.transform.parent = m_Transform;
			
		}
		
		if(m_CoconutJoint1)
		{
			m_CoconutJointOffset1 = m_CoconutJoint1.transform.localPosition;
			m_CoconutJoint1.transform.parent = m_Transform;
		}
		
		if(m_CoconutJoint2)
		{		
			m_CoconutJointOffset2 = m_CoconutJoint2.transform.localPosition;
				m_CoconutJoint2.transform.parent = m_Transform;
		}
		
		if(m_LeafNode)
		{
			m_Leaves = new List<Leaf>(m_LeafNode.childCount);
			
			for(int i = 0; i < m_LeafNode.childCount; ++i)
			{
				Transform child = m_LeafNode.GetChild(i);
				
				// Only children named exactly "Leaf" are animated. Other children of the leaf node
				// keep their pose.
				if(child.name == "Leaf")
				{
					Leaf l = new Leaf();
					l.m_Leaf = child;
					l.m_InitialRotation = child.localEulerAngles;
						
					m_Leaves.Add(l);
				}
			}
		}
	}		
	
	// Use this for initialization
	void Start () 
	{
		m_SpriteBounds = m_MeshFilter.sharedMesh.bounds;
	
		m_InverseMeshHeight = 1.0f / (m_SpriteBounds.max.y - m_SpriteBounds.min.y);
		
		
		//This is used to solve the bug on mesh out of camera view port
		Bounds bounds = m_MeshFilter.sharedMesh.bounds;
		// Expand adds to the size, so the width becomes four times the original, centred on the
		// same point.
		bounds.Expand(new Vector3(bounds.size.x * 3.0f, 0.0f, 0.0f));
		m_MeshFilter.sharedMesh.bounds = bounds;
		
		// More importantly before we can change the vertices we must also mark the current mesh to be dynamic!
		// call this before you start modifying a mesh for maximum performance
		m_MeshFilter.sharedMesh.MarkDynamic();
		
		
	}
	
	#endregion

	#region ENABLE/DISABLE
	
	void OnEnable()
	{
		m_HasWobbled = false;
		m_Collider.enabled = true;
		
		if(m_LeafNode)
		{			
			// On enable, joints are placed at their bent positions directly rather than waiting
			// for MovePosition in Update.
			if(m_CoconutJoint1 && m_CoconutJoint1.CachedTransform)
			{
				m_CoconutJoint1.CachedTransform.position = m_LeafNode.TransformPoint(m_CoconutJointOffset1);
			}
			
			if(m_CoconutJoint2 && m_CoconutJoint2.CachedTransform)
			{
				m_CoconutJoint2.CachedTransform.position = m_LeafNode.TransformPoint(m_CoconutJointOffset2);
			}
			
			if( m_BirdJoint 
				&& m_BirdJoint 
				&& m_BirdJoint.CachedTransform)
			{
				m_BirdJoint.CachedTransform.position = m_LeafNode.TransformPoint(m_BirdJointOffset);
			}	
		}
		
		if(m_MonkeyJoint && m_MonkeyJoint.CachedTransform)
		{
			float minY = m_SpriteBounds.min.y;
			
			float angle = m_BaseAngle;
			// localEulerAngles.z lies in 0 to 360, so values above 180 are negative tilts (350
			// means -10). The base angle is mirrored for them.
			if(m_Transform.localEulerAngles.z > 180.0f)
			{
				angle *= -1;
			}
			
			float totalOffset = m_SwayOscillator.Offset + m_WobbleOscillator.Offset + angle;
			
			Vector3 newPos = (Vector3)m_MonkeyJoint.InitialPosition;
			
			// The monkey uses exponent 1.8 and no vertical squash, matching its Update placement.
			// For example, halfway up the trunk gives 0.5^1.8, about 0.29.
			float influence = Mathf.Pow((newPos.y - minY) * m_InverseMeshHeight, 1.8f);
			
			newPos.x = newPos.x + totalOffset * influence;
			m_MonkeyJoint.CachedTransform.position = m_Transform.TransformPoint(newPos);
			
		}
	}
	
	#endregion
	
	void Update()
	{
		// Sway pauses while wobbles are disabled, but the wobble oscillator is always stepped.
		if(GameController.SharedController.WobblesEnabled)
		{
			m_SwayOscillator.Update(Time.deltaTime);
		}
		
		m_WobbleOscillator.Update(Time.deltaTime);
		
		float angle = m_BaseAngle;
		if(m_Transform.localEulerAngles.z > 180.0f)
		{
			angle *= -1;
		}
		
		float totalOffset = m_SwayOscillator.Offset + m_WobbleOscillator.Offset + angle;
			
		float minY = m_SpriteBounds.min.y;
		
		// Exact float comparison. Any change, however small, rebuilds all vertices.
		if(totalOffset != m_PrevOffset)
		{
			for(int i = 0; i < m_CurrentVertices.Length; ++i)
			{
				Vector3 newPos = m_OriginalVertices[i];
				
				// The base does not move, and the top gets the full offset. Halfway up, the factor
				// is 0.5^2.5, about 0.18. With an offset of 2 and a squash factor of 0.5, the top
				// moves 2 right and 1 down.
				float influence = Mathf.Pow((newPos.y - minY) * m_InverseMeshHeight, 2.5f);
				
				newPos.x = newPos.x + totalOffset * influence;
				// Abs makes bending in either direction shorten the tree.
				newPos.y = newPos.y - Mathf.Abs(totalOffset * influence) * m_HeightSquashFactor;
				
				m_CurrentVertices[i] = newPos;
			}
			
			// After the mesh access in Awake, sharedMesh is this object's own copy, so only this
			// tree bends.
			m_MeshFilter.sharedMesh.vertices = m_CurrentVertices;
		}
		
		m_PrevOffset = totalOffset;
		
		if(m_LeafNode)
		{
			// The leaf node gets the same bend formula as the vertices, at the height of the
			// sprite bounds.
			Vector3 pos = new Vector3(0.0f, m_SpriteBounds.size.y, 0.0f);
			
			float influence = Mathf.Pow((pos.y - minY) * m_InverseMeshHeight, 2.5f);
			
			pos.x = pos.x + totalOffset * influence;
			pos.y = pos.y - Mathf.Abs(totalOffset * influence) * m_HeightSquashFactor;
			
			m_LeafNode.localPosition = pos;
			
			// This sets world rotation, so the tree's own rotation is not added to the tilt.
			m_LeafNode.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, m_LeafNodeAngleScalar * -totalOffset));
			
			//update leaves
			for(int i = 0; i < m_Leaves.Count; ++i)
			{
				m_Leaves[i].m_Oscillator.Update(Time.deltaTime);
				// Each leaf rotates about z from its rest angles by its own oscillator offset.
				m_Leaves[i].m_Leaf.localRotation = Quaternion.Euler(m_Leaves[i].m_InitialRotation + new Vector3(0.0f, 0.0f, m_Leaves[i].m_Oscillator.Offset));
			}
			
			if(m_CoconutJoint1)
			{
				// MovePosition moves the body during the physics step, so jointed bodies follow
				// the trunk under physics.
				m_CoconutJoint1.CachedRigidBody.MovePosition( (Vector2)m_LeafNode.TransformPoint(m_CoconutJointOffset1));
			}
			
			if(m_CoconutJoint2)
			{
				m_CoconutJoint2.CachedRigidBody.MovePosition((Vector2)m_LeafNode.TransformPoint(m_CoconutJointOffset2));
			}
			
			if(m_BirdJoint)
			{
				m_BirdJoint.CachedRigidBody.MovePosition((Vector2)m_LeafNode.TransformPoint(m_BirdJointOffset));			
			}		
		}
		
		if(m_MonkeyJoint != null)
		{
			Vector3 monkeyJointVertex = (Vector3)m_MonkeyJoint.InitialPosition;
			
			float monkeyJointInfluence = Mathf.Pow((monkeyJointVertex.y - minY) * m_InverseMeshHeight, 1.8f);
		
			monkeyJointVertex.x = monkeyJointVertex.x + totalOffset * monkeyJointInfluence;
		
			// The monkey is placed through the tree's transform, not the leaf node's.
			m_MonkeyJoint.CachedRigidBody.MovePosition((Vector2)m_Transform.TransformPoint(monkeyJointVertex));
		}
	}
	
	/// <summary>
	/// Public, so it can trigger the wobble directly. The collider is disabled and the flag set
	/// even when wobbles are off, so no trigger fires again until re-enabled.
	/// </summary>
	public void Wobble()
	{
		if(GameController.SharedController.WobblesEnabled)
		{
			m_WobbleOscillator.Active = true;
		}
		
		m_Collider.enabled = false;	
		m_HasWobbled = true;
	}
	
	void OnTriggerEnter2D(Collider2D collision)
	{
		// Colliders without an attached rigid body are skipped.
		if(!m_HasWobbled 
			&& collision.rigidbody2D
			&& collision.rigidbody2D == GameController.SharedController.PlayerRigidBody)
		{		
			Wobble();
		}
	}
}
