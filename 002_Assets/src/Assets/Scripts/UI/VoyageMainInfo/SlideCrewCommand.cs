/*
 * Slides one or two crew portraits over the ship info for a few seconds. Crew symbols are matched
 * against the account's owned crew to get full-body images. TEMPShowCrew then swaps the right info
 * group for a crew group, and the left one too when there are two crew. It plays transition sounds
 * and swaps the groups back afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DataVar;

public class SlideCrewCommand : UICommand {

	VoyageDetailsPanel panel;
	string[] crew;

	public SlideCrewCommand(VoyageDetailsPanel panel, string[] crew) {
		this.panel = panel;
		this.crew = crew;
	}

    public IEnumerator Execute() {
		// A null or empty array does nothing, and the command ends at once.
		bool hasCrew = crew != null && crew.Length > 0;

		if (hasCrew) {
            var crewToSlide1 = FindCrew(crew [0]);

            panel.crewSprite.ImageRef = crewToSlide1.full_body;


            // Only the first two symbols are used; any further ones are ignored.
            if (crew.Length == 1) {
                yield return panel.StartCoroutine(TEMPShowCrew(false));
            } else if (crew.Length > 1) {
                var crewToSlide2 = FindCrew(crew[1]);

                panel.crewSprite2.ImageRef = crewToSlide2.full_body;

                yield return panel.StartCoroutine(TEMPShowCrew(true));
            }

        }
	}

	/// <summary>
	/// Linear scan that returns the first owned crew whose symbol matches, or null when none does.
	/// </summary>
	Crew FindCrew(string crewSymbol)
    {
        Crew crewToSlide = null;

        foreach (OwnedCrew crew in Account.Instance.character.crew)
        {
            if (crew.symbol == crewSymbol)
            {
                crewToSlide = crew;
                break;
            }
        }

        return crewToSlide;
    }

    IEnumerator TEMPShowCrew(bool bothCrew)
    {
        UISoundMgr.PlayClip(panel.crewTransitionSound);
        panel.crewRightGrp.SetActive(true);
        panel.infoRightGrp.SetActive(false);

        // The left slide follows the right one by half a second.
        if (bothCrew)
        {
            yield return new WaitForSeconds(0.5f);
            panel.infoLeftGrp.SetActive(false);
            panel.crewLeftGrp.SetActive(true);
        }

        // The crew groups stay up for 5 seconds, so one crew takes 5 s in total and two take 5.5
        // s.
        yield return new WaitForSeconds(5f);

        panel.crewRightGrp.SetActive(false);
        panel.crewLeftGrp.SetActive(false);
        panel.infoRightGrp.SetActive(true);
        panel.infoLeftGrp.SetActive(true);

        UISoundMgr.PlayClip(panel.shipTransitionSound);
    }
}
