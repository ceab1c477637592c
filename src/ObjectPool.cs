/*
 * Keeps one scene-wide pool. Awake builds maxIntances copies of each configured prefab under an
 * inactive parent and keys each type's free queue by the hash of its name. GetFreeObject dequeues
 * a copy and gives null when the type is unknown or its queue is empty; the pool never grows.
 * ReturnPooledObject reparents a copy under the inactive parent, deactivates it and enqueues it
 * again. Objects passed to OrphanPooledObject are checked in every Update and returned once
 * GameController reports that their checked position should be cleaned up.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
    [System.Serializable]
    public class ObjectType
    {
        public GameObject prefab;
        public string     name;
        public int        maxIntances;
        /// <summary>
        /// Filled in Awake from name's hash; callers must pass the same name string or hash.
        /// </summary>
        public int        nameHash;
    }

    struct OrphanedObject
    {
        public Transform m_Transform;
        /// <summary>
        /// The transform whose position decides when the orphan is returned.
        /// </summary>
        public Transform  m_PositionCheckTransform;
        public Queue<Transform> m_FreeObjectQueue;
    }

    public static ObjectPool sm_ObjectPool;
    public List<ObjectType> m_PooledObjectTypes;
    
    List<OrphanedObject> m_OrphanedObjects;

    /// <summary>
    /// Values are Queue&lt;Transform&gt; stored as object and cast back on each lookup.
    /// </summary>
    Dictionary<int, object> m_FreeObjects = new Dictionary<int, object>();
    Transform m_InactiveObjectsParent;

    public static ObjectPool Instance
    {
        get
        {
            return sm_ObjectPool;
        }
    }
    
    void Awake()
    {
        // A second pool logs an error and builds nothing, so sm_ObjectPool keeps the first
        // instance.
        if (sm_ObjectPool)
        {
            Debug.LogError("Only once instance of an object pool is allowed!");
            return;
        }

        m_OrphanedObjects        = new List<OrphanedObject>(64);

        GameObject inactiveParentObject = new GameObject();
        m_InactiveObjectsParent = inactiveParentObject.transform;
        m_InactiveObjectsParent.parent = transform;
        m_InactiveObjectsParent.name   = "Inactive Objects";
        // With the parent inactive, every pooled copy under it is inactive in the hierarchy.
        inactiveParentObject.SetActive(false);

        foreach (ObjectType type in m_PooledObjectTypes)
        {
            Queue<Transform> objects = new Queue<Transform>();
            for (int i = 0; i < type.maxIntances; ++i)
            {
                GameObject poolObject = (GameObject)Instantiate(type.prefab);
                poolObject.transform.parent = m_InactiveObjectsParent.transform;
                objects.Enqueue(poolObject.transform);
            }

            // Two types with the same name give the same key, and Add then throws.
            type.nameHash = type.name.GetHashCode();

            m_FreeObjects.Add(type.nameHash, objects);
        }

        // The static is set only after every queue is built.
        sm_ObjectPool = this;
    }
    
    public Transform GetFreeObject(string type)
    {
        return GetFreeObject(type.GetHashCode());
    }

    public Transform GetFreeObject(int typeHash)
    {
        object entry;
        // For an unknown hash the entry stays null, the cast gives null, and the method returns
        // null.
        m_FreeObjects.TryGetValue(typeHash, out entry);
        Queue<Transform> queue = entry as Queue<Transform>;

        if (queue != null)
        {
            if (queue.Count > 0)
            {
                return queue.Dequeue();
            }
        }
        
        return null;
    }

    public void OrphanPooledObject(string type, Transform objectTransform, Transform positionCheckTransform = null)
    {
        OrphanPooledObject(type.GetHashCode(), objectTransform, positionCheckTransform);
    }

    public void OrphanPooledObject(int typeHash, Transform objectTransform, Transform positionCheckTransform = null)
    {
        if (objectTransform != null)
        {
            OrphanedObject orphanedObject;
            orphanedObject.m_Transform                 = objectTransform;
            // Without a position check transform the object's own position is checked.
            orphanedObject.m_PositionCheckTransform    = positionCheckTransform ? positionCheckTransform : objectTransform;

            // The queue is looked up now by indexer, which throws for a hash that was never
            // registered.
            orphanedObject.m_FreeObjectQueue           = m_FreeObjects[typeHash] as Queue<Transform>;
            
            m_OrphanedObjects.Add(orphanedObject);
        }
        else
        {
            Debug.LogError("Invalid transform passed to objectTransform");
        }
    }

    void Update()
    {
        UpdateOrphanedObjects();
    }

    void UpdateOrphanedObjects()
    {
        int index = 0;
        // The index advances only when nothing is removed, because RemoveAt shifts the later
        // entries down.
        while (index < m_OrphanedObjects.Count)
        {
            OrphanedObject orphanedObject = m_OrphanedObjects[index];
            if (GameController.SharedController.ShouldCleanupPhysicsObject(orphanedObject.m_PositionCheckTransform.position))
            {
                ReturnPooledObject(ref orphanedObject.m_FreeObjectQueue, orphanedObject.m_Transform);
                m_OrphanedObjects.RemoveAt(index);
            }
            else
            {
                ++index;
            }
        }
    }
    
    public void ReturnPooledObject(string type, Transform objectTransform)
    {
        ReturnPooledObject(type.GetHashCode(), objectTransform);
    }

    /// <summary>
    /// An unknown type hash is ignored without an error.
    /// </summary>
    public void ReturnPooledObject(int typeHash, Transform objectTransform)
    {
        object entry;
        m_FreeObjects.TryGetValue(typeHash, out entry);
        Queue<Transform> queue = entry as Queue<Transform>;
        if (queue != null)
        {
            ReturnPooledObject(ref queue, objectTransform);
        }
    }

    public void ReturnPooledObject(ref Queue<Transform> queue, Transform objectTransform)
    {
        // Reparenting under the inactive parent and disabling keep returned copies out of the
        // scene until they are dequeued again.
        objectTransform.parent = m_InactiveObjectsParent;
        objectTransform.gameObject.SetActive(false);
        queue.Enqueue(objectTransform);
    }
}
