/*
 * Shows one challenge of a conflict as a node in 3D: name, total difficulty, skill icon, a color
 * for the best crew's relative difficulty, lock, reward and result markers, and lines to its child
 * challenges. Init sets all of these from the challenge container and runs first; before it,
 * UpdateIcon does nothing and the line setters find no lines. UpdateIcon can be called again as
 * the crew changes, and ShowResult and the line setters change state later. CreateGrid and the
 * line ends share one spacing, so lines end where child nodes sit.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengeNode3d : MonoBehaviour
{
	/// <summary>
	/// Distance between neighbouring grid cells in local units, used both to place nodes and to end
	/// lines at child nodes.
	/// </summary>
	private const float GRID_NODE_SPACING = 20f;

	[HideInInspector]
	public Conflict.Challenge challenge;
	[HideInInspector]
	public Quest.MasteryLevel masteryLevel = Quest.MasteryLevel.Standard;

	public Renderer nodeRenderer;
	public TextMesh nameText;
	public TextMesh difficultyText;
	public SpriteRenderer skillIcon;
	public Skill[] skillKeys = new Skill[0];
	public Sprite[] skillSprites = new Sprite[0];
	public GameObject selectedObj;
	public GameObject successObj;
	public GameObject failureObj;
	public GameObject criticalObj;
	public GameObject lockedObj;
	public GameObject rewardObj;
	public LineRenderer lineTemplate;

	public Color easyColor = Color.green;
	public Color moderateColor = Color.yellow;
	public Color hardColor = Color.red;
	public Color lockedColor = Color.gray;
	public Color lineColor = Color.white;
	public Color completeLineColor = Color.cyan;

	private readonly Dictionary<Conflict.Challenge, LineRenderer> _lines = new Dictionary<Conflict.Challenge, LineRenderer>();

	// the node field of a scene that holds none: one node per grid cell, laid out as the field places its selector
	public static ChallengeNode3d[] CreateGrid(Transform parent, int width, int height)
	{
		var nodes = new ChallengeNode3d[width * height];
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				var go = new GameObject("node_" + x + "_" + y);
				go.transform.SetParent(parent, false);
				// Columns run along x and rows toward lower z: with height 3, y=0 sits at z=-40
				// and y=2 at z=0.
				go.transform.localPosition = new Vector3(x * GRID_NODE_SPACING, 0f, (height - y - 1) * -GRID_NODE_SPACING);
				// The array index is x*height+y: with height 3, cell (1,2) is at index 5.
				nodes[x * height + y] = go.AddComponent<ChallengeNode3d>();
			}
		}
		return nodes;
	}

	public void Init(Conflict.ChallengeContainer container, Conflict.Challenge challenge, Crew[] crew, bool crewSelect)
	{
		this.challenge = challenge;
		// Only a ConflictProgress carries a mastery level; other containers leave the default or
		// the level set last.
		var progress = container as Conflict.ConflictProgress;
		if (progress != null)
		{
			masteryLevel = progress.mastery_level;
		}

		if (nameText != null)
		{
			nameText.text = challenge.name;
		}
		if (difficultyText != null)
		{
			difficultyText.text = container.GetTotalDifficulty(challenge, masteryLevel).ToString();
		}
		if (skillIcon != null)
		{
			skillIcon.sprite = FindSkillSprite(challenge.skill);
		}
		if (rewardObj != null)
		{
			rewardObj.SetActive(challenge.HasRewards() && !challenge.critical.claimed);
		}

		BuildLines();
		SetSelected(false);
		ClearResult();
		UpdateIcon(crew);

		// During crew selection no result is shown, and a result with crew 0 is skipped too.
		Conflict.ChallengeResult result = crewSelect ? null : container.FindResultById(challenge.id);
		if (result != null && result.crew != 0)
		{
			ShowResult(result);
		}
	}

	public void UpdateIcon(Crew[] crew)
	{
		if (challenge == null)
		{
			return;
		}
		bool anyCrew = false;
		bool anyUnlocked = false;
		// Starts at Hard and keeps the smallest enum value found among crew with no lock
		// description.
		RelativeDifficulty best = RelativeDifficulty.Hard;
		for (int i = 0; crew != null && i < crew.Length; i++)
		{
			if (crew[i] == null)
			{
				continue;
			}
			anyCrew = true;
			if (challenge.GetLockDescription(crew[i]) != null)
			{
				continue;
			}
			anyUnlocked = true;
			RelativeDifficulty difficulty = challenge.CalculateRelativeDifficulty(crew[i], masteryLevel);
			if (difficulty < best)
			{
				best = difficulty;
			}
		}
		// The lock shows only when there is crew and all of it is locked; with no crew the node is
		// gray and has no lock.
		SetActive(lockedObj, anyCrew && !anyUnlocked);
		Color color = lockedColor;
		if (anyUnlocked)
		{
			color = best == RelativeDifficulty.Easy ? easyColor : best == RelativeDifficulty.Moderate ? moderateColor : hardColor;
		}
		if (nodeRenderer != null)
		{
			nodeRenderer.material.color = color;
		}
	}

	public void ShowResult(Conflict.ChallengeResult result)
	{
		if (result == null)
		{
			ClearResult();
			return;
		}
		SetActive(successObj, result.success);
		SetActive(failureObj, !result.success);
		SetActive(criticalObj, result.criticalSuccess);
		// A critical success hides the reward marker; a plain success leaves it as Init set it.
		if (rewardObj != null && result.criticalSuccess)
		{
			rewardObj.SetActive(false);
		}
	}

	public void SetSelected(bool selected)
	{
		SetActive(selectedObj, selected);
	}

	public void UnselectNode()
	{
		SetSelected(false);
	}

	public void SetLineToChildVisible(Conflict.Challenge child, bool visible)
	{
		LineRenderer line;
		if (_lines.TryGetValue(child, out line))
		{
			line.enabled = visible;
			line.SetColors(lineColor, lineColor);
		}
	}

	// a line that does not lie on the path taken stays hidden
	public void SetLineToChildColor(Conflict.Challenge child, bool complete, Color color)
	{
		LineRenderer line;
		if (_lines.TryGetValue(child, out line))
		{
			line.enabled = complete;
			if (complete)
			{
				line.SetColors(color, color);
			}
		}
	}

	private void BuildLines()
	{
		// Destroys the lines of a previous Init so repeated calls do not pile up lines; the
		// template itself is kept.
		foreach (var line in _lines.Values)
		{
			if (line != null && line != lineTemplate)
			{
				Destroy(line.gameObject);
			}
		}
		_lines.Clear();
		if (lineTemplate == null)
		{
			return;
		}
		lineTemplate.enabled = false;
		for (int i = 0; i < challenge.childChallenges.Count; i++)
		{
			Conflict.Challenge child = challenge.childChallenges[i];
			LineRenderer line = Instantiate(lineTemplate, transform);
			line.useWorldSpace = false;
			line.positionCount = 2;
			line.SetPosition(0, Vector3.zero);
			// Line ends are local offsets to the child's grid cell; a child one column right in
			// the same row gives (20, 0, 0).
			line.SetPosition(1, new Vector3((child.grid_x - challenge.grid_x) * GRID_NODE_SPACING, 0f, (child.grid_y - challenge.grid_y) * GRID_NODE_SPACING));
			line.SetColors(lineColor, lineColor);
			line.enabled = true;
			_lines[child] = line;
		}
	}

	private void ClearResult()
	{
		SetActive(successObj, false);
		SetActive(failureObj, false);
		SetActive(criticalObj, false);
	}

	private Sprite FindSkillSprite(Skill skill)
	{
		// Keys and sprites are paired by index up to the shorter array; an unmatched skill gives a
		// null sprite.
		for (int i = 0; i < skillKeys.Length && i < skillSprites.Length; i++)
		{
			if (skillKeys[i] == skill)
			{
				return skillSprites[i];
			}
		}
		return null;
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}
}
