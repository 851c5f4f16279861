using TMPro;
using UnityEngine;

// while enabled, the roll text spins through random values until the real roll is written into it
public class ContestRollRandomizer : MonoBehaviour
{
	private const int MaxShownRoll = 999;
	private const float SecondsPerChange = 0.05f;

	private TextMeshProUGUI _text;
	private float _nextChange;

	private void OnEnable()
	{
		_text = GetComponent<TextMeshProUGUI>();
		_nextChange = 0f;
	}

	private void Update()
	{
		if (_text == null)
		{
			return;
		}
		_nextChange -= Time.deltaTime;
		if (_nextChange <= 0f)
		{
			_nextChange = SecondsPerChange;
			_text.text = Random.Range(0, MaxShownRoll + 1).ToString();
		}
	}
}
