/*
 * Plain record for a placed component, with its GameObject, type number, transform, width and
 * object instances; the list starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadedComponent
{
    public GameObject m_GameObject;
    public int m_ComponentType;
    public Transform m_Transform;
    public float m_Width;
    public List<LevelObjectInstance> m_LevelObjects = new List<LevelObjectInstance>();
}
