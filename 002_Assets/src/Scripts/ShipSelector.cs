/*
 * Manages the hand of card buttons and which card is selected. Start hooks each button's click to
 * OnSelected with that button's own index, and a selection highlights one button and stores its
 * card in selectedCard. SlotCard puts a drawn card into the first empty button, and PlaySelected
 * empties the button holding a played card, so between them they keep the hand filled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Royale {
    public class ShipSelector : MonoBehaviour {

        public ShipButton[] buttons;
        public Image next;
        public Card selectedCard;
        public bool canSelect = true;

        private void Start () {
            for (int i = 0; i < buttons.Length; i++) {
                int index = i;// copy for the closure
                buttons[i].button.onClick.AddListener(() => {
                    OnSelected(index);
                });
            }
        }

        public void ClearSelection () {
            selectedCard = null;
            int c = buttons.Length;
            for (int i = 0; i < c; i++) {
                buttons[i].selected = false;
            }
        }

        public void UpdateButtonStates (int currentMana) {
            int c = buttons.Length;
            for (int i = 0; i < c; i++) {
                buttons[i].UpdateState(currentMana);
            }
        }

        #region Adjusting The Deck

        /// <summary>
        /// Only the first empty slot receives the card; when no slot is empty, nothing happens. The
        /// selection is cleared first so the new draw starts unselected.
        /// </summary>
        public void SlotCard (Card c, bool firstTime = false) {
            int count = buttons.Length;
            for (int i = 0; i < count; i++) {
                ShipButton b = buttons[i];
                if (b.card == null) {
                    ClearSelection();
                    b.card = c;
                    b.DrawButton(firstTime);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches by reference and handles every button holding the card. Deselecting before
        /// clearing card lets the setter still refresh that button.
        /// </summary>
        public void PlaySelected (Card c) {
            int count = buttons.Length;
            for (int i = 0; i < count; i++) {
                if (buttons[i].card == c) {
                    ShipButton b = buttons[i];
                    b.selected = false;
                    b.PlayButton();
                    b.card = null;
                }
            }

            selectedCard = null;
        }

        #endregion Adjusting the Deck

        #region Button Selection State

        /// <summary>
        /// When selection is blocked, a click clears any selection instead. An empty slot can be
        /// selected, which leaves selectedCard null.
        /// </summary>
        private void OnSelected (int index) {
            if (canSelect) {
                selectedCard = buttons[index].card;
                int c = buttons.Length;
                for (int i = 0; i < c; i++) {
                    buttons[i].selected = i == index;
                }
            }
            else {
                ClearSelection();
            }
        }

        #endregion Button Selection State
    }
}
