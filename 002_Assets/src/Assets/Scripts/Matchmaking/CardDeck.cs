/*
 * A ScriptableObject asset holding an array of cards, made from the asset menu.
 */
using Royale;
using UnityEngine;

namespace Matchmaking
{
	[CreateAssetMenu(menuName = "AlvaTra/RoyaleCardDeck")]
	public class CardDeck : ScriptableObject
	{
		public Card[] cards = new Card[0];
	}
}
