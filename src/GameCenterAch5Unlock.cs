/*
 * When the object starts, reports this achievement id at 100 percent and logs whether the platform
 * accepted the report.
 */
using UnityEngine;

public class GameCenterAch5Unlock : MonoBehaviour
{
	// Use this for initialization
	private void Start()
	{
		//achievement report;
		Social.ReportProgress("exampleach5", 100, (bool result) => {
			if (result) {
				Debug.Log("achievement report success");							
			} else {
				Debug.Log("achievement report fail");
			}
		});
	}
	
}
