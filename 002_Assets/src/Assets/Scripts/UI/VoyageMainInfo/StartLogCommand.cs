/*
 * Asks the voyage service to start its log, passing the same refresh time as both arguments, and
 * ends after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartLogCommand : UICommand {
	float refreshTime;

	public StartLogCommand(float refreshTime) {
		this.refreshTime = refreshTime;
	}

	public IEnumerator Execute() {
		VoyageService.Instance.StartLog (refreshTime, refreshTime);

		yield return null;
	}

}
