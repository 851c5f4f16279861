/*
 * Shows a floating damage number. StartText sizes the font by damage, places and shows the text,
 * and punch-scales it with DOTween. It then starts a coroutine that waits the delay, drifts the
 * text and fades it from the start colour to the end colour over the duration, then clears and
 * hides it. Start hides the text at first.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ShipBattleAttackText : MonoBehaviour {
	public TextMesh text;
	public Renderer rend;
	public float    Yspeed;

	private void Start() {
		text = GetComponent<TextMesh>();
		rend = gameObject.GetComponent<Renderer>();
		rend.enabled = false;
		text.text = string.Empty;
	}

	public void StartText(int dmg, Vector3 position, string display, Color startCol, Color endCol, float duration = 2, float delay = 0) {
		// Font size steps up with damage: 4000 gets 30, and anything over 20000 gets 60.
		if (dmg <= 3000) {
			text.fontSize = 20;
		} else if (dmg <= 5000) {
			text.fontSize = 30;
		} else if (dmg <= 7000) {
			text.fontSize = 45;
		} else if (dmg <= 12000) {
			text.fontSize = 50;
		} else if (dmg <= 20000) {
			text.fontSize = 55;
		} else {
			text.fontSize = 60;
		}

		transform.position = position;
		text.text = display;
		text.color = startCol;
		var endPos = position;
		rend.enabled = true;
		transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1), 0.4f, 5, 1f);
		StartCoroutine(AnimateText(endPos, startCol, endCol, duration, delay));
	}

	private IEnumerator AnimateText(Vector3 position, Color startCol, Color endCol, float duration = 0.5f, float delay = 0) {
		yield return new WaitForSeconds(delay);
		var  timer   = 0f;
		var  progress = 0f;
		var  dur     = duration;
		var  newPos  = position;
		// One random value drives both x and y, so the text drifts diagonally by up to Yspeed
		// either way.
		float _rand   = Random.Range(-Yspeed, Yspeed);

		while (timer < dur) {
			timer += Time.deltaTime;
			progress = timer / dur;
			var result = Color.Lerp(startCol, endCol, progress);

			newPos.y = position.y + _rand * progress;
			newPos.x = position.x + _rand * progress;

			transform.position = newPos;
			text.color = result;
			yield return null;
		}

		EndText();
	}

	public void EndText() {
		text.text = string.Empty;
		rend.enabled = false;
	}
}
