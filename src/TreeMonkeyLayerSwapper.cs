/*
 * Keeps a renderer on its own sorting layer while a tree monkey is up, copies the monkey's sorting
 * layer when OnMonkeyFall fires, and restores the saved layer on each enable.
 */
using UnityEngine;

public class TreeMonkeyLayerSwapper : MonoBehaviour {

	public				TreeMonkey	m_ParentMonkey;

	private				Renderer	m_Renderer;
	private				int			m_DefaultLayer;
	
	private void Awake()
	{
		m_Renderer				= renderer;
		m_DefaultLayer 			= m_Renderer.sortingLayerID;

		m_ParentMonkey.OnMonkeyFall += OnMonkeyFall;
	}

	private void OnEnable()
	{
		m_Renderer.sortingLayerID = m_DefaultLayer;
	}

	void OnMonkeyFall()
	{
		// Change our sorting to the same as our parent
		m_Renderer.sortingLayerID = m_ParentMonkey.renderer.sortingLayerID;
	}
}
