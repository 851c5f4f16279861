/*
 * Animates one card slot of the hand with three DOTween sequences that are built once and kept
 * paused. One bobs in a loop while the card is affordable, one slides down when the card is
 * played, and one slides back up when a new card is drawn. UpdateState picks the colour and
 * bobbing from the selection, the playing flag and the last mana value passed in. PlayButton
 * raises isPlaying and slides the button out. DrawButton refreshes the face and, after the
 * slide-out time, slides it back before clearing isPlaying.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Royale {

    public class ShipButton : MonoBehaviour {

        [Header("Game Data")]
        public Card card;
        public bool isPlaying;

        [Header("UI Pointers")]
        public Button button;
        public TMPro.TextMeshProUGUI manaCost;

        [HideInInspector]
        public Image buttonImage;

        private Transform myTrans; // performance
        /// <summary>
        /// Resting local position; the bob and both slides are measured from it.
        /// </summary>
        private Vector3 startPosition = new Vector3(0.0f, -50.0f, 0.0f);

        private Sequence readySequence;
        private Sequence playSequence;
        private Sequence drawSequence;
        /// <summary>
        /// Seconds for each slide, also used for both waits in WaitAndSetPlaying.
        /// </summary>
        private float playTransitionTime = 0.5f;

        private bool select;
        private bool readyToDraw;
        /// <summary>
        /// Mana from the last UpdateState(int) call, reused whenever the selection changes.
        /// </summary>
        private int lastKnownMana;
        private Color notReadyColor = new Color(0.6f, 0.6f, 0.7f, 1f);

        // creates all the ready animations, and define the button anims that play after play transition and redraw trasition -> to spawn next ships

        private void Awake () {
            TryCache();
        }
        
        /// <summary>
        /// Setting it refreshes the look only when a card is slotted, because UpdateState reads the
        /// card's mana cost.
        /// </summary>
        public bool selected {
            get { return select; }
            set {
                select = value;
                if (card != null) {
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Fills in only what is missing, so repeated calls cost little and a sequence that was
        /// killed and nulled is rebuilt, paused.
        /// </summary>
        private void TryCache () {
            if (myTrans == null) {
                myTrans = transform;
            }

            if (readySequence == null) {
                readySequence = ReadySequence();
                readySequence.Pause();
            }

            if (drawSequence == null) {
                drawSequence = DrawSequence();
                drawSequence.Pause();
            }

            if (playSequence == null) {
                playSequence = PlaySequence();
                playSequence.Pause();
            }

            if (buttonImage == null) {
                buttonImage = button.image;
            }
        }

        public void UpdateState (int currentMana) {
            lastKnownMana = currentMana;
            UpdateState();
        }

        /// <summary>
        /// Nothing changes while isPlaying is set. Unselected and affordable: bob and fade to
        /// white. Unselected and not affordable: stop, snap to rest and fade to the grey tint.
        /// Selected: stop, snap to rest and fade to yellow.
        /// </summary>
        public void UpdateState () {
            TryCache();

            if (!selected && !isPlaying) {
                if (lastKnownMana >= card.manaCost) {
                    // Restarting only when stopped keeps a running bob from jumping back to its
                    // start.
                    if (!readySequence.IsPlaying()) {
                        readySequence.Restart(true);
                    }
                    buttonImage.DOColor(Color.white, 0.2f);
                }
                else {
                    if (readySequence != null) {
                        if (readySequence.IsPlaying()) {
                            readySequence.Pause();
                        }
                        myTrans.localPosition = startPosition;
                        buttonImage.DOColor(notReadyColor, 0.2f);
                    }
                }
            }
            else if (selected && !isPlaying) {
                if (readySequence.IsPlaying()) {
                    readySequence.Pause();
                }
                myTrans.localPosition = startPosition;
                buttonImage.DOColor(Color.yellow, 0.2f);
            }
        }

        /// <summary>
        /// Ignored while already playing. The ready bob is killed and nulled so it cannot move the
        /// button during the slide; TryCache rebuilds it later.
        /// </summary>
        public void PlayButton () {
            TryCache();

            if (!isPlaying) {
                readySequence.Pause();
                readySequence.Kill();
                readySequence = null;
                myTrans.localPosition = startPosition;

                isPlaying = true;
                playSequence.Restart(true);
            }
        }

        public void UpdateDisplayFromCard () {
            buttonImage.sprite = card.sprite;
            manaCost.text = card.manaCost.ToString();
        }

        /// <summary>
        /// A button that is not playing, such as on the first deal, only gets its new face. A
        /// button that was played also runs the return sequence.
        /// </summary>
        public void DrawButton (bool doOverride = true) {
            TryCache();

            UpdateDisplayFromCard();

            if (isPlaying) {
                StartCoroutine(WaitAndSetPlaying(false));
            }
        }

        /// <summary>
        /// Lets the slide-out finish, jumps the button to the lowered position and slides it up.
        /// isPlaying stays set until the slide-up ends, so UpdateState leaves the button alone
        /// meanwhile.
        /// </summary>
        IEnumerator WaitAndSetPlaying (bool playing) {
            yield return Yielders.Seconds(playTransitionTime);

            playSequence.Pause();
            playSequence.Kill();
            playSequence = null;
            myTrans.localPosition = new Vector3(0.0f, startPosition.y - 150, 0.0f);

            drawSequence.Restart(true);

            yield return Yielders.Seconds(playTransitionTime);

            isPlaying = playing;
        }

        #region Animations

        private Sequence ReadySequence () {
            Sequence mySequence = DOTween.Sequence();
            // Loops forever between the rest position and 2 units above it, 0.3 seconds each way.
            mySequence.Append(myTrans.DOLocalMoveY(startPosition.y + 2.0f, 0.3f));
            mySequence.SetLoops(-1, LoopType.Yoyo);
            // Auto-kill is off so the sequence can be paused and restarted many times.
            mySequence.SetAutoKill(false);

            return mySequence;
        }

        private Sequence PlaySequence () {
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(myTrans.DOLocalMoveY(startPosition.y - 150.0f, playTransitionTime));
            mySequence.SetAutoKill(false);

            return mySequence;
        }

        private Sequence DrawSequence () {
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(myTrans.DOLocalMoveY(startPosition.y, playTransitionTime));
            mySequence.SetAutoKill(false);

            return mySequence;
        }

        void OnApplicationQuit () {
            if (readySequence != null) {
                readySequence = null;
            }
            if (playSequence != null) {
                playSequence = null;
            }
            if (drawSequence != null) {
                drawSequence = null;
            }
        }

        #endregion Animations
    }


}
