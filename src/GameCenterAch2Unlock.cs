/*
 * On start, reports this achievement id as fully complete and logs whether the platform accepted
 * it.
 */
using UnityEngine;

public class GameCenterAch2Unlock : MonoBehaviour
{	
	private void Start()
	{	
Social.ReportProgress("exampleach2", 100, (bool result) => {
			if (result) {
				Debug.Log("achievement report success");							
			} else {
				Debug.Log("achievement report fail");
			}
		});
	}	
}
