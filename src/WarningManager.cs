/*
 * Pools a fixed number of warning icons, instantiated in Awake from m_BaseIconObject, and assigns
 * them to tracked transforms. Free icons wait under a deactivated "Inactive Icons" child, so they
 * do not update. CreateWarningIcon moves an icon under this object, making it active in the
 * hierarchy so that WarningIcon.OnEnable resets it. DestroyWarningIcon moves the icon back and
 * requeues it, and Instance refers to the most recently awakened manager.
 */
using UnityEngine;
using System.Collections.Generic;
public class WarningManager : MonoBehaviour 
{
    public GameObject m_BaseIconObject;
    public int m_MaxWarningIcons;
    public Queue<WarningIcon> m_FreeObjectQueue;
    public List<WarningIcon> m_ActiveObjects;
    Transform m_InactiveObjectsTransform;
    Transform m_Transform;
    static WarningManager sm_WarningManager;
    public static WarningManager Instance
    {
        get
        {
            return sm_WarningManager;
        }
    }
    void Awake()
    {
        sm_WarningManager = this;
        m_Transform = transform;
        m_FreeObjectQueue = new Queue<WarningIcon>();
        m_ActiveObjects = new List<WarningIcon>();
        GameObject inactiveObjects = new GameObject("Inactive Icons");
        m_InactiveObjectsTransform = inactiveObjects.transform;
        m_InactiveObjectsTransform.parent = m_Transform;
        // Deactivating the holder disables every pooled icon under it without changing the icons'
        // own active flags.
        inactiveObjects.SetActive(false);
        for(int i = 0; i < m_MaxWarningIcons; i++)
        {
            GameObject warningObjectGO = Instantiate(m_BaseIconObject) as GameObject;
            Transform warningObjectTransform = warningObjectGO.transform;
            m_FreeObjectQueue.Enqueue(warningObjectTransform.GetComponent<WarningIcon>());
            warningObjectTransform.parent = m_InactiveObjectsTransform;
        }
    }
    public void CreateWarningIcon(Transform parentObject)
    {
        // When the pool is empty the request is dropped, so no more than m_MaxWarningIcons icons
        // are handed out at once.
        if(m_FreeObjectQueue.Count > 0)
        {
            WarningIcon warningIcon = m_FreeObjectQueue.Dequeue();
            warningIcon.CachedTransform.parent = m_Transform;
            warningIcon.m_ParentObject = parentObject;
            m_ActiveObjects.Add(warningIcon);
        }
    }
    public void DestroyWarningIcon(Transform parentObject)
    {
        for(int i = 0; i < m_ActiveObjects.Count; i++)
        {
            // Only the first icon tracking this transform is released. If CreateWarningIcon ran
            // twice for the same transform, one icon stays active.
            if(m_ActiveObjects[i].m_ParentObject == parentObject)
            {
                WarningIcon warningIcon = m_ActiveObjects[i];
                warningIcon.m_ParentObject = null;
                warningIcon.CachedTransform.parent = m_InactiveObjectsTransform;
                m_FreeObjectQueue.Enqueue(warningIcon);
                m_ActiveObjects.RemoveAt(i);
                break;
            }
        }
    }
}
