/*
 * Pools instances of one prefab loaded from Resources by name, for a LevelComponentManager that
 * parks free instances under its FreeObjectsParent. The pool size comes from reference counting:
 * callers count uses with AddReference, ResetReferenceCount keeps the largest count seen, and
 * Initialise preallocates that many instances. Instantiate hands out a free instance or null, and
 * Return deactivates and requeues one. Instances placed in m_OrphanedObjects are returned by
 * Update once they and their children are out of view, or all at once when the game enters
 * CharacterSelect.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelObjectPool 
{
    public string m_PrefabName;

    private Object m_BaseObject;
    private LevelComponentManager m_ComponentManager;
    private Queue<LevelObjectInstance> m_FreeObjects;
    /// <summary>
    /// Handed-out instances waiting to be recycled by Update or by the CharacterSelect sweep; each
    /// entry is removed as it is returned.
    /// </summary>
    public List<LevelObjectInstance> m_OrphanedObjects = new List<LevelObjectInstance>();

    /// <summary>
    /// Initialise creates this many instances, so it is zero until a count has been reset at least
    /// once.
    /// </summary>
    private int m_MaxReferences;
    private int m_ReferenceCount;

    public LevelObjectPool(string prefabName)
    {
        m_PrefabName = prefabName;
        // Subscribes in the constructor, so SharedController must exist before any pool is made.
        GameController.SharedController.OnGameStateChanged += OnGameStateChanged;
    }

    public void ResetReferenceCount()
    {
        // Example: counts of 3, then 5, then 2 leave m_MaxReferences at 5.
        m_MaxReferences = Mathf.Max(m_MaxReferences, m_ReferenceCount);
        m_ReferenceCount = 0;
    }

    public void AddReference()
    {
        m_ReferenceCount++;
    }

    void OnGameStateChanged()
    {
        if( GameController.CurrentGameState == GameController.GameState.CharacterSelect )
        {
            // Works from the end so each RemoveAt drops the last slot without shifting the rest.
            while( m_OrphanedObjects.Count > 0 )
            {
                Return( m_OrphanedObjects[m_OrphanedObjects.Count-1] );
                m_OrphanedObjects.RemoveAt( m_OrphanedObjects.Count-1 );
            }
        }
    }

    public void Initialise( LevelComponentManager componentManager )
    {
        m_ComponentManager = componentManager;
        m_FreeObjects = new Queue<LevelObjectInstance>();

        // Preload the actual prefab for instantiation later
        m_BaseObject = Resources.Load( m_PrefabName );
        if( m_BaseObject == null )
        {
            Debug.LogError("Could not load prefab " + m_PrefabName);
        }

        // Init all the free objects
        for( int i = 0; i < m_MaxReferences; ++i )
        {
            CreateNewInstance();
        }
    }

    public void CreateNewInstance()
    {
        // Needs Initialise to have run first, which supplies the prefab and the component manager.
        GameObject obj = Object.Instantiate( m_BaseObject ) as GameObject;
        Transform trans = obj.transform;
        trans.parent = m_ComponentManager.FreeObjectsParent;
        trans.position = Vector3.zero;
        trans.localScale = Vector3.one;
        obj.SetActive(false);

        LevelObjectInstance newInstance = new LevelObjectInstance();
        newInstance.m_Transform = trans;
        newInstance.m_GameObject = obj;
        newInstance.m_LevelObjectPool = this;
        newInstance.m_RigidBody = obj.rigidbody2D;

        PhysicsObject physicsObject = obj.GetComponent<PhysicsObject>();
        if( physicsObject )
        {
            // Links the physics component back to its pool entry.
            physicsObject.LevelObject = newInstance;
        }

        m_FreeObjects.Enqueue( newInstance );
    }

    public LevelObjectInstance Instantiate()
    {
        LevelObjectInstance retval = null;
        
        // An empty pool returns null and does not grow; callers must handle that.
        if( m_FreeObjects.Count > 0 )
        {
            retval = m_FreeObjects.Dequeue();

            // Clear velocity (in case the previous object had a rigidbody and send it flying away)
            if( retval.m_RigidBody != null )
            {
                retval.m_RigidBody.velocity = Vector3.zero;
                retval.m_RigidBody.angularVelocity = 0.0f;
            }       
        }

        return retval;
    }

    public void Return( LevelObjectInstance instance )
    {
        // The instance joins the back of the queue, so free instances are reused in the order they
        // came back.
        m_FreeObjects.Enqueue( instance );

        instance.m_Transform.parent = m_ComponentManager.FreeObjectsParent;
        instance.m_Transform.position = Vector3.zero;
        instance.m_GameObject.SetActive( false );
    }

    // Returns objects to the free list if they are no longer seen by the camera
    public void Update()
    {
        int idx = 0;
        while( idx < m_OrphanedObjects.Count )
        {
            bool recylceParent = false;
            // An orphan is recycled only when its own position and every direct child's position
            // pass the cleanup test; the first child still in view keeps it.
            if( GameController.SharedController.ShouldCleanupPhysicsObject( m_OrphanedObjects[idx].m_Transform.position ) )
            {
                recylceParent = true;
                for( int i = 0, count = m_OrphanedObjects[idx].m_Transform.childCount; i < count; ++i ) 
                {
                    if( !GameController.SharedController.ShouldCleanupPhysicsObject( m_OrphanedObjects[idx].m_Transform.GetChild(i).position ) )
                    {
                        recylceParent = false;
                        break;
                    }
                }
            }

            if( recylceParent )
            {
                Return( m_OrphanedObjects[idx] );
                m_OrphanedObjects.RemoveAt(idx);
            }
            else
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next orphan into idx.
                ++idx;
            }
        }
    }
}
