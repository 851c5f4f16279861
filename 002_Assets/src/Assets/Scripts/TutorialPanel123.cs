/*
 * A tutorial overlay that shows a header and three sub-panels, filled and opened through a fluent
 * Builder. OpenPanel copies the builder's texts, images, continue callback and analytic onto the
 * panel, then calls Open and BeginTutorial. BeginTutorial resets alphas and transforms, fades the
 * sub-panels in one after another, and then reveals the confirm button. Clicking it either shrinks
 * the panel away, or, when infoButtonLocation is set, also flies the doober there with spinning
 * and particle effects. Both paths invoke the continue callback and end in KillAnim, which closes
 * the panel.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using ModestTree;
using TMPro;
using TalreRia.Analytics;

public class TutorialPanel123 : UIPanel
{
	public TextMeshProUGUI header;
	public Transform infoButtonLocation;
	public Transform doober;
	public Button confirmButton;
	/// <summary>
	/// Fetched in BeginTutorial and used later by OneTwoThreeSequence.
	/// </summary>
	Image confirmButtonImg;
	public Image bloomFade;
	public CanvasGroup panelFader;
	public RectTransform rotateTarget;
	public Image dooberSprite;
	public GameObject particle;
	public GameObject particle2;
	public GameObject window;

	Sequence scaleSequence;
	Sequence rotation;
	Sequence finishSequence;

	public TutorialSubPanel Sub1;
	public TutorialSubPanel Sub2;
	public TutorialSubPanel Sub3;
	System.Action _onContinue;

	/// <summary>
	/// Defaults to a null analytic, so Opened and Closed can be called without null checks;
	/// ResetTutorial restores this default.
	/// </summary>
	private IPanelAnalytic _panelAnalytic = new NullPanelAnalytic();

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.TutorialTooltip; }
	}


	/// <summary>
	/// Runs when the panel fade finishes, so the next build starts blank and an old continue
	/// callback is not reused.
	/// </summary>
	public void ResetTutorial()
	{

		header.text = string.Empty;
		Sub1.Header.text = string.Empty;
		Sub1.Content.text = string.Empty;
		Sub1.Image.ImageRef = null;
		Sub2.Header.text = string.Empty;
		Sub2.Content.text = string.Empty;
		Sub2.Image.ImageRef = null;
		Sub3.Header.text = string.Empty;
		Sub3.Content.text = string.Empty;
		Sub3.Image.ImageRef = null;
		_onContinue = null;
		_panelAnalytic = new NullPanelAnalytic();
	}

	public void BeginTutorial()
	{
		_panelAnalytic.Opened();
		confirmButton.gameObject.SetActive(false);
		confirmButtonImg = confirmButton.GetComponent<Image>();
		transform.GetComponent<Animation>().Play();
		particle2.SetActive(false);
		window.transform.localScale = new Vector3(1f, 1f, 1f);
		rotateTarget.rotation = Quaternion.Euler(0, 0, 0);

		//set everything to be invis!
		Color target = rotateTarget.GetComponent<Image>().color;
		target.a = 0f;
		rotateTarget.GetComponent<Image>().color = target;
		target = confirmButtonImg.color;
		target.a = 0f;
		confirmButtonImg.color = target;
		target = bloomFade.color;
		target.a = 0f;
		bloomFade.color = target;
		target = dooberSprite.color;
		target.a = 1f;
		dooberSprite.color = target;
		transform.GetComponent<CanvasGroup>().alpha = 0f;
		rotateTarget.parent.gameObject.transform.position = Vector3.zero;

		rotateTarget.parent.gameObject.SetActive(false);
		particle.gameObject.SetActive(false);

		StartCoroutine(OneTwoThreeSequence());

		// Clears the handlers from earlier runs so that repeated BeginTutorial calls do not stack
		// them.
		confirmButton.onClick.RemoveAllListeners();

		// The Unity object check is false when no location is assigned, which selects the plain
		// shrink path.
		if (infoButtonLocation)
		{
			confirmButton.onClick.AddListener(MinimizeAndStartDoober);
		}
		else
		{
			confirmButton.onClick.AddListener(MinimizePanel);
		}
	}

	/// <summary>
	/// Sub-panels start fading at 0, 0.7 and 1.4 seconds; the button appears at 2.1 seconds and is
	/// fully opaque at 3.6 seconds.
	/// </summary>
	public IEnumerator OneTwoThreeSequence()
	{
		Sub1.FadeIn();
		yield return new WaitForSeconds(0.7f);
		Sub2.FadeIn();
		yield return new WaitForSeconds(0.7f);
		Sub3.FadeIn();
		yield return new WaitForSeconds(0.7f);
		confirmButton.gameObject.SetActive(true);
		confirmButtonImg.DOFade(1f, 1.5f);
	}

	void MinimizePanel()
	{
		_panelAnalytic.Closed();
		scaleSequence = DOTween.Sequence();
		// Scale and fade run together for 0.25 seconds, then the bloom fades for 0.5 seconds, so
		// KillAnim fires at 0.75 seconds; the ease chained on the Append applies to the whole
		// sequence.
		scaleSequence.Append(window.transform.DOScale(0.5f, 0.25f).OnComplete(EnableDoober));
		scaleSequence.Join(panelFader.DOFade(0f, 0.25f).OnComplete(ResetTutorial));
		scaleSequence.Append(bloomFade.DOFade(0f, 0.5f).OnComplete(KillAnim)).SetEase(Ease.InCirc);
		// The continue callback runs immediately on click, before the close animation ends.
		if (_onContinue != null)
		{
			_onContinue();
		}
	}

	void MinimizeAndStartDoober()
	{
		_panelAnalytic.Closed();
		particle2.GetComponent<ParticleSystem>().loop = true;
		particle2.SetActive(true);
		rotateTarget.parent.gameObject.SetActive(true);
		// Both rotation tweens share this id so KillAnim can stop them, including the infinitely
		// looping 5-second spin below.
		rotation = DOTween.Sequence().SetId("rotationSeqID");
		rotation.Append(rotateTarget.DORotate(new Vector3(0, 0, 359), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear));
		rotation.Join(rotateTarget.GetComponent<Image>().DOFade(0.2f, 1f));
		rotateTarget.DORotate(new Vector3(0, 0, 359), 5f, RotateMode.LocalAxisAdd).SetLoops(-1,LoopType.Restart).SetEase(Ease.Linear).SetId("rotationSeqID");

		scaleSequence = DOTween.Sequence();
		scaleSequence.Append(window.transform.DOScale(0f, 0.25f).OnComplete(EnableDoober));
		scaleSequence.Join(panelFader.DOFade(0f, 0.25f).OnComplete(ResetTutorial));
		scaleSequence.Append(bloomFade.DOFade(0f, 0.5f)).SetEase(Ease.InCirc);

		window.transform.GetComponent<Animation>().Play();
		// The doober's 1.5-second move starts at 1 second, so the sequence, and with it
		// FinishAnim, completes at 2.5 seconds.
		scaleSequence.Insert(1f, doober.DOMove(infoButtonLocation.position, 1.5f)).SetEase(Ease.InOutSine).OnComplete(FinishAnim);
		if (_onContinue != null)
		{
			_onContinue();
		}
	}

	public void EnableDoober()
	{
		// The particles loop while the doober flies; FinishAnim turns looping off so they finish
		// their current cycle.
		particle.GetComponent<ParticleSystem>().loop = true;
		particle.gameObject.SetActive(true);
	}

	public void FinishAnim()
	{
		finishSequence = DOTween.Sequence();
		finishSequence.Append(rotateTarget.GetComponent<Image>().DOFade(0f, 1.5f));
		finishSequence.Join(dooberSprite.DOFade(0f, 1.5f)).OnComplete(KillAnim);

		particle2.GetComponent<ParticleSystem>().loop = false;
		particle2.GetComponent<ParticleSystem>().Play();

		particle.GetComponent<ParticleSystem>().loop = false;
		particle.GetComponent<ParticleSystem>().Play();
	}

	public void KillAnim()
	{
		rotateTarget.parent.gameObject.SetActive(false);
		// Passing false stops the tweens where they are instead of jumping them to their end
		// values.
		DOTween.Kill("rotationSeqID",false);
		window.transform.GetComponent<CanvasGroup>().alpha = 1f;
		Close();
	}

    /// <summary>
    /// Stops both particle systems so they do not keep emitting after the panel is hidden.
    /// </summary>
    void OnDisable()
    {
        particle.GetComponent<ParticleSystem>().Stop();
        particle2.GetComponent<ParticleSystem>().Stop();
	}







    //I BUILD THE PANEL!!!!
    public static Builder Build()
	{
		return new Builder();
	}

	/// <summary>
	/// Collects content without touching any panel until Show; sub-panels left unset keep default
	/// structs with null texts and images.
	/// </summary>
	public class Builder
	{
		string _header;

		SubPanel _subPanelOne = new SubPanel();
		SubPanel _subPanelTwo = new SubPanel();
		SubPanel _subPanelThree = new SubPanel();
		struct SubPanel
		{
			public string Header;
			public string Content;
			public ImageRef Image;
		}

		System.Action _onContinue;

		private IPanelAnalytic _panelAnalytic = new NullPanelAnalytic();

		public Builder()
		{

		}

		public Builder Header(string header)
		{
			_header = header;
			return this;
		}

		public Builder SubPanelOne(string header, string content, ImageRef image)
		{
			_subPanelOne = new SubPanel {
				Header = header,
				Content = content,
				Image = image
			};
			return this;
		}
		public Builder SubPanelTwo(string header, string content, ImageRef image)
		{
			_subPanelTwo = new SubPanel {
				Header = header,
				Content = content,
				Image = image
			};
			return this;
		}
		public Builder SubPanelThree(string header, string content, ImageRef image)
		{
			_subPanelThree = new SubPanel {
				Header = header,
				Content = content,
				Image = image
			};
			return this;
		}


		public Builder OnContinue(System.Action onContinue)
		{
			_onContinue = onContinue;
			return this;
		}

		public Builder WithAnalytic(IPanelAnalytic panelAnalytic)
		{
			_panelAnalytic = panelAnalytic;
			return this;
		}

		public void Show()
		{
			// OpenPanel receives the panel instance supplied by UIMgr.
			UIMgr.Instance.EnsurePanel<TutorialPanel123>(OpenPanel);
		}

		void OpenPanel(TutorialPanel123 panel)
		{
			panel.header.text = _header;
			panel.Sub1.Header.text = _subPanelOne.Header;
			panel.Sub1.Content.text = _subPanelOne.Content;
			panel.Sub1.Image.ImageRef = _subPanelOne.Image;
			panel.Sub2.Header.text = _subPanelTwo.Header;
			panel.Sub2.Content.text = _subPanelTwo.Content;
			panel.Sub2.Image.ImageRef = _subPanelTwo.Image;
			panel.Sub3.Header.text = _subPanelThree.Header;
			panel.Sub3.Content.text = _subPanelThree.Content;
			panel.Sub3.Image.ImageRef = _subPanelThree.Image;

			panel._onContinue = _onContinue;
			panel._panelAnalytic = _panelAnalytic;

			// BeginTutorial starts a coroutine, which Unity allows only on an active object, so it
			// comes after Open.
			panel.Open();
			panel.BeginTutorial();
		}
	}
}
