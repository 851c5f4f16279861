/*
 * Base for the objects that cards spawn on the battle map. SpawnAt places one on the grid, turns
 * it and starts the card's activation countdown. Once in the simulation, it counts that down one
 * tick at a time and then calls the subclass's DoActiveTick on every tick. The grid position is
 * the authority and the transform follows it. The owner decides which player's playable list it
 * sits in and its team colour.
 */
using Matchmaking;
using UnityEngine;

namespace Royale
{
	// A ghost is the player's own preview of a spawn until the spawn comes back from the room; it takes no part in the game.
	public abstract class Playable : SimBehavior
	{
		[HideInInspector]
		public bool ghost;
		[HideInInspector]
		public Card myCard;
		[HideInInspector]
		public int currentActivationTimer;
		[HideInInspector]
		public int currentHitPoints;
		[HideInInspector]
		public int currentLifespan;
		[HideInInspector]
		public int accelerationTicks;
		[HideInInspector]
		public int currentSpeed;

		protected Transform myTrans;

		private MapVector _position;
		private Player _owner;
		private bool _registered;

		public MapVector position
		{
			get { return _position; }
		}

		// Setting the owner puts the playable among its player's (and the enemy's) playables, unless it is a ghost.
		public Player owner
		{
			get { return _owner; }
			set
			{
				if (_owner == value)
				{
					return;
				}
				if (_registered)
				{
					_owner.UnregisterPlayable(this);
					_registered = false;
				}
				_owner = value;
				if (_owner != null)
				{
					// ghost must be set before the owner is assigned, because registration is
					// decided here and is not revisited if ghost changes later.
					if (!ghost)
					{
						_owner.RegisterPlayable(this);
						_registered = true;
					}
					// Ghosts still take the team colour, so the preview matches the side it
					// belongs to.
					SetTeamColor(_owner.isSelf);
				}
			}
		}

		protected virtual void Awake()
		{
			myTrans = transform;
		}

		public override void SimEnter()
		{
			base.SimEnter();
			OnTick(SimTick);
		}

		public override void SimExit()
		{
			base.SimExit();
			// The _registered flag keeps a later owner change from unregistering the playable a
			// second time.
			if (_registered)
			{
				_owner.UnregisterPlayable(this);
				_registered = false;
			}
		}

		public virtual void SpawnAt(int x, int y, Vector3 rotation, Card c)
		{
			SetPosition(x, y);
			SetRotation(rotation);
			myCard = c;
			currentActivationTimer = myCard.activationTicks;

			// Position and rotation are set first because the effect spawns at the transform's
			// pose.
			PlayCardFX();
		}

		public abstract void SetTeamColor(bool isPlayer);

		public abstract void DoActiveTick();

		public void SetPosition(int x, int y)
		{
			_position = new MapVector(x, y);
			if (myTrans == null)
			{
				myTrans = transform;
			}
			myTrans.position = _position.ToWorldSpace();
		}

		public void SetRotation(Vector3 rotation)
		{
			if (myTrans == null)
			{
				myTrans = transform;
			}
			myTrans.rotation = Quaternion.Euler(rotation);
		}

		protected void PlayCardFX()
		{
			if (!ghost && myCard != null && myCard.playFX != null)
			{
				ObjectPool.Spawn(myCard.playFX, myTrans.position, myTrans.rotation);
			}
		}

		protected void DoMovement(Movement movement, MapVector from, MapVector to)
		{
			// Speed is read before the tick count increments, so the first step uses tick 0.
			currentSpeed = movement.Speed(accelerationTicks);
			accelerationTicks++;

			int distance = from.Distance(to);
			if (currentSpeed <= 0 || distance == 0)
			{
				return;
			}
			if (distance <= currentSpeed)
			{
				SetPosition(to.x, to.y);
			}
			else
			{
				// Each call makes a straight step of currentSpeed grid units: from (0,0) toward
				// (300000,400000), at distance 500000 and speed 100000, it lands on (60000,80000).
				// Within one step of the target it snaps onto it.
				SetPosition(
					from.x + (int)((long)(to.x - from.x) * currentSpeed / distance),
					from.y + (int)((long)(to.y - from.y) * currentSpeed / distance));
			}
		}

		// The model flies an arc over the ground path, landing on the destination.
		protected void DoMovement(Movement movement, MapVector destination, Vector3 destinationWorldSpace, float totalFlightDistance)
		{
			DoMovement(movement, _position, destination);

			Vector3 ground = _position.ToWorldSpace();
			float left = Vector3.Distance(ground, destinationWorldSpace);
			float progress = totalFlightDistance > 0f ? Mathf.Clamp01(1f - left / totalFlightDistance) : 1f;
			// Height is sin(progress·π) times a quarter of the flight distance, so a 4-unit flight
			// peaks 1 unit up halfway and is at ground level at both ends. Only the transform
			// rises; position stays on the ground.
			myTrans.position = ground + Vector3.up * (Mathf.Sin(progress * Mathf.PI) * totalFlightDistance * 0.25f);
		}

		private void SimTick(long tick)
		{
			if (ghost || IsSimDestroyed)
			{
				return;
			}
			// With activationTicks set to 3, the first three ticks only count down, and
			// DoActiveTick first runs on the fourth.
			if (currentActivationTimer > 0)
			{
				currentActivationTimer--;
				return;
			}
			DoActiveTick();
		}
	}
}
