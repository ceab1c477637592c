/*
 * On start, reports this achievement id as fully complete and logs whether the platform accepted
 * it.
 */
using UnityEngine;

public class GameCenterAch4Unlock : MonoBehaviour
{	
	private void Start()
	{
		Social.ReportProgress("exampleach4", 100, (bool result) => {
			if (result) {
				Debug.Log("achievement report success");							
			} else {
				Debug.Log("achievement report fail");
			}
		});
	}
}
