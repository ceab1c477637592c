/*
 * Plain data record for one level component, with its size, bird and ship settings, difficulty
 * range, valid area types and component type; m_LevelObjects starts as an empty list, never null.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelComponentDef
{
    public string m_Name;
    public float m_Width;
    public float m_HeightAboveOcean;
    public bool m_BirdTriggerValid;
    public float m_BirdTriggerCoords;
    public float m_MonkeyShipTime;
    public int m_Difficulty;
    public int m_MaxDifficulty;
    public MonkeyShip.BoatType m_MonkeyShipType;
    public GameController.AreaType[] m_ValidAreaTypes;
    public LevelComponentParams.ComponentType m_ComponentType;
    public List<LevelObjectDef> m_LevelObjects = new List<LevelObjectDef>();

    public LevelComponentDef(string name)
    {
        m_Name = name;
    }
}
