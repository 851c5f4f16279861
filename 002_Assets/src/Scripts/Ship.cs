/*
 * Drives one unit on the match grid through a fixed per-tick order: DoActiveTick checks for death,
 * picks a destination, attacks, applies self effects, spawns and then moves. Target choice scores
 * other ships with TargetEval and keeps the highest positive score, and the same scoring serves
 * both attacking and moving. Damage and stat modifiers pass between ships through Damage, AddStats
 * and ApplyStats, and StatManager keeps the timed modifier records. Update runs every frame,
 * separately from the tick: it scales the health bar and turns the ship toward
 * moveDestinationWorldSpace. When the ship leaves the simulation, SimExit starts a coroutine that
 * plays the model's death and then destroys the GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Royale {

    public class Ship : Playable {

        /// <summary>
        /// Additive adjustments to a ship's stats, added into statModifiers by AddStats and
        /// subtracted by RemoveStats. Single attacks add attackPower to the damage, AttackTarget
        /// adds attackDelay to the cooldown, and moveRate is copied to the movement's bonusSpeed.
        /// </summary>
        [System.Serializable]
        public class StatModifiers {
            public int moveRate;
            public int attackMoveRate;
            public int attackPower;
            public int attackDelay;
        }

        [Header("Stat Config")]
        public ShipStats stats;

        [Header("Movement State")]
        public bool moving;
        /// <summary>
        /// Grid cell the ship heads for. DoTargetting rewrites it on each tick according to the
        /// movement type, except for CurveToPoint, which keeps the point chosen in SpawnAt.
        /// </summary>
        public MapVector moveDestination = new MapVector();
        /// <summary>
        /// World-space copy of moveDestination, refreshed at the end of every DoTargetting call.
        /// Update turns the ship toward it, and CurveToPoint movement flies to it.
        /// </summary>
        public Vector3 moveDestinationWorldSpace = new Vector3();
        /// <summary>
        /// Straight-line distance from the station to the target point, measured once at spawn and
        /// passed only to CurveToPoint movement.
        /// </summary>
        private float totalFlightDistance;

        [Header("Health Bar")]
        public Transform healthBar;

        [Header("Team Color")]
        public MeshRenderer[] shipRenderer;
        [Space]
        public Material redTeam;
        public Material blueTeam;

        [Header("Other Ship Relationships")]
        public Ship recentAttacker;
        /// <summary>
        /// Current attack choice from DoAttack. Enemies read it in TargetEval to retaliate against
        /// a ship that is aiming at them.
        /// </summary>
        public Ship attackTarget;
        public Ship recentTarget;
        [HideInInspector]
        public int attackCooldown;
        [HideInInspector]
        public bool currentlyAttacking;
        [HideInInspector]
        public int spawnCooldown;
        [HideInInspector]
        public StatModifiers statModifiers;

        /// <summary>
        /// Ships this ship has already given stat modifiers to; ApplyStats uses it so the same
        /// modifiers are not stacked twice.
        /// </summary>
        private List<Ship> effectedShips = new List<Ship>();

        [HideInInspector]
        public TelveVia.SpaceShipModel myModel;

        public override void SimEnter () {
            base.SimEnter();

        }

        public override void SimExit () {
            base.SimExit();
           
            // play Die
            StartCoroutine(DoDeath());
        }

        /// <summary>
        /// CurveToPoint ships start at their owner's station and fly to cell (x, y). Every other
        /// type is placed directly at (x, y) by the base class.
        /// </summary>
        public override void SpawnAt (int x, int y, Vector3 rotation, Card c) {

            ResetStats();
            if (myTrans == null) {
                myTrans = transform;
            }

            if (stats.movement.type == MoveType.CurveToPoint) {
                SetPosition(owner.station.position.x, owner.station.position.y);
                SetRotation(rotation);
                myCard = c;
                currentActivationTimer = myCard.activationTicks;

                PlayCardFX();

                moveDestination = new MapVector(x, y);
                moveDestinationWorldSpace = moveDestination.ToWorldSpace();

                // Measured from the station position set just above, before any movement happens.
                totalFlightDistance = Vector3.Distance(myTrans.position, moveDestinationWorldSpace);
            }
            else {
                base.SpawnAt(x, y, rotation, c);

                // Ships that can move start with their own cell as the destination. DoTargetting
                // replaces it on the first tick for Straight ships, and for Hunt and the random
                // types the distance is zero, so they pick a new destination at once.
                if (stats.movement.type != MoveType.None) {
                    moveDestination = new MapVector(x, y);
                    moving = true;
                }
            }
        }

        /// <summary>
        /// The local player's ships get the blue material and all others get red. Assigning
        /// sharedMaterial swaps the material on each renderer without making a copy per renderer.
        /// </summary>
        public override void SetTeamColor (bool isPlayer) {
            if (shipRenderer != null) {
                Material mat = isPlayer ? blueTeam : redTeam;
                int c = shipRenderer.Length;
                for (int i = 0; i < c; i++) {
                    shipRenderer[i].sharedMaterial = mat;
                }
            }
        }

        /// <summary>
        /// Caches the model component on first use, restores full hit points and zeroes
        /// acceleration. Modifiers, lifespan and cooldowns keep their current values.
        /// </summary>
        public void ResetStats () {
            if (myModel == null) {
                myModel = GetComponent<TelveVia.SpaceShipModel>();
            }

            currentHitPoints = stats.life.hitPoints;
            accelerationTicks = 0;
        }

        #region Target Finding

        /// <summary>
        /// Scores one ship as a target and can redirect the target: an ally under attack yields its
        /// attacker instead. The enemy station scores ai_stationPriority at any range. An ally
        /// within ai_defendRange that has a recentAttacker scores ai_defendPriority times that
        /// attacker's threat. An enemy within ai_aggroRange scores ai_aggroPriority times its
        /// threat. An enemy farther out that is attacking this ship scores ai_defendPriority times
        /// its threat. Anything else scores 0.
        /// </summary>
        private int TargetEval (Ship next, out Ship target) {
            int dist = position.Distance(next.position);

            target = next;
            if (next == owner.enemy.station) {
                return stats.ai_stationPriority;
            }

            if (next.owner == owner) { // same team
                // defend behaviour
                if (dist <= stats.ai_defendRange) {
                    if (next.recentAttacker != null) {
                        target = next.recentAttacker;
                        return stats.ai_defendPriority * target.stats.ai_threatLevel;
                    }
                }
            }
            else {
                // aggro
                if (dist <= stats.ai_aggroRange) {
                    return stats.ai_aggroPriority * target.stats.ai_threatLevel;
                }

                // retaliate
                if (next.attackTarget == this) {
                    return stats.ai_defendPriority * target.stats.ai_threatLevel;
                }
            }

            return 0;
        }

        /// <summary>
        /// Keeps the ship with the highest score above zero, and the first one wins ties, so ships
        /// scoring 0 are never chosen and null means nothing qualified. For an attack, the possibly
        /// redirected target must be within attackRange; for movement, this ship only needs at
        /// least one gear. Example: a ship in range scoring 3 and one out of range scoring 5 give
        /// the first for an attack and the second for movement.
        /// </summary>
        private Ship FindBestTarget (bool forAttack) {
            Ship t = null;
            int highest = 0;

            int count = owner.allPlayables.Count;
            for (int i = 0; i < count; i++) {
                Ship nextShip = owner.allPlayables[i] as Ship;
                if (nextShip == null) {
                    continue;
                }

                if (nextShip != this) {
                    Ship next;
                    int val = TargetEval(nextShip, out next);
                    if (val > highest) {
                        bool inRangeToAttack = position.Distance(next.position) <= stats.attack.attackRange;
                        bool hasMovement = stats.movement.gears.Length > 0;

                        if (forAttack && inRangeToAttack) {
                            highest = val;
                            t = next;
                        }
                        else if (!forAttack && hasMovement) {
                            highest = val;
                            t = next;
                        }
                    }
                }
            }

            return t;
        }

        #endregion Target Finding

        #region Simulation Tick

        public override void DoActiveTick () {
            // Measured before DoTargetting can change moveDestination.
            int destDistance = position.Distance(moveDestination);

            // Called first, so lifespan types count once per tick here and the end conditions are
            // tested on the state left by the previous tick.
            CheckForDead();

            // search for potential attack target before move so that chase type moves are handled correctly
            DoTargetting(destDistance);
            DoAttack();
            DoEffects();
            DoSpawn();
            DoMove(destDistance);
        }

        /// <summary>
        /// Returns the cell of the best movement target and sets moving to true. When no target is
        /// found, moving becomes false and the old destination is kept.
        /// </summary>
        private MapVector NewMoveTarget () {
            Ship next = FindBestTarget(false);
            if (next == null) {
                moving = false;
            }
            else {
                moving = true;
                return new MapVector(next.position.x, next.position.y);
            }

            return moveDestination;
        }

        /// <summary>
        /// Only the listed movement types move. CurveToPoint uses the world-space point and the
        /// flight distance from spawn instead of the current grid position.
        /// </summary>
        private void DoMove (int destDistance) {
            switch (stats.movement.type) {
                case MoveType.Straight:
                    DoMovement(stats.movement, position, moveDestination);
                    break;
                case MoveType.Hunt: // hunt attack target
                    // Hunters stay in place while currentlyAttacking is true.
                    if (!currentlyAttacking) {
                        DoMovement(stats.movement, position, moveDestination);
                    }
                    break;
                case MoveType.RandomX:
                    DoMovement(stats.movement, position, moveDestination);
                    break;
                case MoveType.RandomXY:
                    DoMovement(stats.movement, position, moveDestination);
                    break;
                case MoveType.CurveToPoint:
                    DoMovement(stats.movement, moveDestination, moveDestinationWorldSpace, totalFlightDistance);
                    break;
            }
        }

        /// <summary>
        /// While the cooldown runs, no retargeting happens. Once it reaches zero, the best in-range
        /// target is chosen and attacked, which resets the cooldown. Example: attackDelay 10 with a
        /// modifier of -3 sets the cooldown to 7, so the next seven ticks only count down and the
        /// attack repeats on the eighth.
        /// </summary>
        private void DoAttack () {
            if (attackCooldown > 0) {
                attackCooldown--;
                return;
            }

            Ship next = FindBestTarget(true); // attack move

            // The model's continuous fire is restarted only when the target changes, so an
            // unchanged target keeps its current firing effect. Without a model,
            // currentlyAttacking is left untouched.
            if (attackTarget != next && myModel != null) {
                // reset shooting
                myModel.StopFireContinuously();
                currentlyAttacking = false;

                if (next != null) {
                    TelveVia.SpaceShipModel target = next.myModel;
                    if (target != null) {
                        myModel.FireContinuously(target);
                        currentlyAttacking = true;
                    }
                }
            }

            attackTarget = next;

            if (attackTarget != null) {
                AttackTarget(attackTarget, true);
            }
           
        }

        /// <summary>
        /// Applies the ship's attack with itself as the target, without resetting the cooldown.
        /// This happens every tick for OnTick, or while within half the attack range of the
        /// destination for OnTargetReached; with integer division, attackRange 5 gives 2 cells. For
        /// AreaOfEffect, the blast is centred on the ship's own position.
        /// </summary>
        private void DoEffects () {
            // effect self
            if (stats.effectMoment == EffectMoment.OnTick) {
                AttackTarget(this, false);
            }
            else if (stats.effectMoment == EffectMoment.OnTargetReached && position.Distance(moveDestination) <= stats.attack.attackRange / 2) {
                AttackTarget(this, false);
            }
        }

        /// <summary>
        /// withDamage marks a real attack, and only then is the cooldown reset to attackDelay plus
        /// its modifier. Single damage adds statModifiers.attackPower. The AoE branch uses
        /// stats.attack.attackPower alone and passes a null source, so every ship it damages has
        /// recentAttacker cleared.
        /// </summary>
        private void AttackTarget (Ship target, bool withDamage) {
            if (withDamage) {
                attackCooldown = stats.attack.attackDelay + statModifiers.attackDelay;
            }
            recentTarget = target;

            // With attackStopMove set, every attack or self effect restarts acceleration from
            // zero.
            if (stats.attackStopMove) {
                accelerationTicks = 0;
            }

            switch (stats.attack.type) {
                case DamageType.Single: // single target
                    target.Damage(this, stats.attack.attackPower + statModifiers.attackPower);
                    break;
                case DamageType.AreaOfEffect: // aoe
                    // Visits every ship in owner.allPlayables except this one, measuring distance
                    // from the target rather than from this ship. Enemies take damage whenever
                    // attackPower is positive; ships not owned by the enemy take damage only with
                    // friendlyFire; structures on either side are hit only when damageStructures
                    // is set. Ships in the radius receive stat modifiers when effectMoment is
                    // OnDamage, even if attack power is zero.
                    int c = owner.allPlayables.Count;
                    for (int i = 0; i < c; i++) {
                        Playable p = owner.allPlayables[i];
                        Ship next = p as Ship;

                        if (next != null) {
                            if (next != this) {
                                if (next.owner == owner.enemy) { // enemy
                                    if (next.stats.type == ShipType.Structure) {
                                        if (stats.attack.damageStructures && target.position.Distance(next.position) <= stats.attack.aoeRadius) {
                                            // damage enemy structure

                                            if (stats.attack.attackPower > 0) {
                                                next.Damage(null, stats.attack.attackPower);
                                            }

                                            if (stats.modifyEnemyStats && stats.effectMoment == EffectMoment.OnDamage) {
                                                ApplyStats(next, stats.enemyStatModifiers);// apply stat changes
                                            }
                                        }
                                    }
                                    else if (target.position.Distance(next.position) <= stats.attack.aoeRadius) {
                                        // damage enemy ship

                                        if (stats.attack.attackPower > 0) {
                                            next.Damage(null, stats.attack.attackPower);
                                        }

                                        if (stats.modifyEnemyStats && stats.effectMoment == EffectMoment.OnDamage) {
                                            ApplyStats(next, stats.enemyStatModifiers);// apply stat changes
                                        }
                                    }
                                }
                                else { // at least on our team
                                    if (next.stats.type == ShipType.Structure) {

                                        if (stats.attack.damageStructures && target.position.Distance(next.position) <= stats.attack.aoeRadius) {
                                            // damage our structure

                                            if (stats.attack.friendlyFire && stats.attack.attackPower > 0) {
                                                next.Damage(null, stats.attack.attackPower);
                                            }

                                            if (stats.modifyAllyStats && stats.effectMoment == EffectMoment.OnDamage) {
                                                ApplyStats(next, stats.allyStatModifiers);// apply stat changes
                                            }
                                        }
                                    }
                                    else if (target.position.Distance(next.position) <= stats.attack.aoeRadius) {
                                        // damage our ship

                                        if (stats.attack.friendlyFire && stats.attack.attackPower > 0) {
                                            next.Damage(null, stats.attack.attackPower);
                                        }

                                        if (stats.modifyAllyStats && stats.effectMoment == EffectMoment.OnDamage) {
                                            ApplyStats(next, stats.allyStatModifiers);// apply stat changes
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives a target this ship's modifiers at most once while StatManager holds a matching
        /// record. StatModifiers is a class, so the record lookup compares the modifier object by
        /// reference. A repeat call while the target is still in effectedShips does nothing. A new
        /// application registers a record with effectDuration and the FX, then adds the modifiers
        /// to the target.
        /// </summary>
        private void ApplyStats (Ship target, StatModifiers mods) {
            // a ship whose timed effect has run out may be affected again
            if (!StatManager.Instance.modifiedStatRecords.Exists(record => record.target == target && record.modifiers == mods)) {
                effectedShips.Remove(target);
            }
            if (!effectedShips.Contains(target)) {
                effectedShips.Add(target);

                StatManager.AddStatRecord(target, mods, stats.effectDuration, stats.effectedShipFX);
                target.AddStats(mods);
            }
        }

        /// <summary>
        /// Straight ships aim at the enemy station's column on their own row, and this is set again
        /// on every tick. Hunt and the random types pick a new destination only once they are
        /// within half the attack range of the current one, and RandomX changes just the column.
        /// Other types keep their destination.
        /// </summary>
        private void DoTargetting (int destDistance) {
            switch (stats.movement.type) {
                case MoveType.Straight:
                    moveDestination.x = owner.enemy.station.position.x;
                    moveDestination.y = position.y;
                    moving = true;
                    break;
                case MoveType.Hunt: // hunt attack target
                    if (destDistance <= stats.attack.attackRange / 2) { // close enough
                        moveDestination = NewMoveTarget();
                    }
                    break;
                case MoveType.RandomX:
                    if (destDistance <= stats.attack.attackRange / 2) { // close enough
                        moveDestination.x = Movement.RandomDestination(stats.movement, RandomInt(), RandomInt()).x;
                    }
                    break;
                case MoveType.RandomXY:
                    if (destDistance <= stats.attack.attackRange / 2) { // close enough
                        moveDestination = Movement.RandomDestination(stats.movement, RandomInt(), RandomInt());
                    }
                    break;
                    
            }

            // Refreshed on every tick so that Update and CurveToPoint movement follow the current
            // destination.
            moveDestinationWorldSpace = moveDestination.ToWorldSpace();
        }

        #endregion Simulation Tick

        #region Live and Let Destroy

        /// <summary>
        /// Zero or negative amounts are ignored entirely, so they neither set recentAttacker nor
        /// run the death check.
        /// </summary>
        public void Damage (Ship source, int amt) {
            if (amt <= 0) {
                return;
            }

            recentAttacker = source;

            currentHitPoints -= amt;
            CheckForDead();
        }

        /// <summary>
        /// Adds the modifiers into statModifiers and pushes the summed moveRate to the movement's
        /// bonusSpeed.
        /// </summary>
        public void AddStats (StatModifiers newStats) {
            statModifiers.attackDelay += newStats.attackDelay;
            statModifiers.attackMoveRate += newStats.attackMoveRate;
            statModifiers.attackPower += newStats.attackPower;
            statModifiers.moveRate += newStats.moveRate;

            stats.movement.bonusSpeed = statModifiers.moveRate;
        }

        /// <summary>
        /// The inverse of AddStats: removing the same modifiers that were added returns
        /// statModifiers and bonusSpeed to their earlier values.
        /// </summary>
        public void RemoveStats (StatModifiers newStats) {
            statModifiers.attackDelay -= newStats.attackDelay;
            statModifiers.attackMoveRate -= newStats.attackMoveRate;
            statModifiers.attackPower -= newStats.attackPower;
            statModifiers.moveRate -= newStats.moveRate;

            stats.movement.bonusSpeed = statModifiers.moveRate;
        }

        /// <summary>
        /// Counts one tick at a time up to spawnRate and spawns on the tick after, so spawnRate 40
        /// spawns a ship every 41 ticks. The counter resets even when the card's prefab is not a
        /// Playable; in that case nothing spawns and no cost is paid.
        /// </summary>
        private void DoSpawn () {
            if (!stats.spawnShips) {
                return;
            }

            if (spawnCooldown >= stats.spawnRate) {
                spawnCooldown = 0;

                Playable p = stats.cardToSpawn.playablePrefab as Playable;
                if (p != null) {
                    // The new ship appears at this ship's world position.
                    owner.DoSpawn(myTrans.position, stats.cardToSpawn);

                    // pay tax
                    PaySpawnTax();
                }
            }
            else {
                spawnCooldown++;
            }
        }

        /// <summary>
        /// With a HitPoints cost, spawning can kill the spawner, so the death check runs straight
        /// away.
        /// </summary>
        private void PaySpawnTax () {
            switch (stats.spawnCost) {
                case SpawnCost.None:
                    break;
                case SpawnCost.HitPoints:
                    currentHitPoints -= stats.spawnCostAmount;
                    CheckForDead();
                    break;
            }
        }

        #endregion Live and Let Destroy

        #region Per Frame Updates and Extras

        /// <summary>
        /// The health bar's x scale is the remaining share of maximum hit points, floored at 0: 30
        /// of 120 gives 0.25.
        /// </summary>
        private void Update () {
            if (healthBar != null) {
                healthBar.localScale = new Vector3(
                    Mathf.Max(currentHitPoints, 0) / (float)stats.life.hitPoints,
                    1.0f,
                    1.0f);
            }

            if (moving) {
                DoRotation(moveDestinationWorldSpace, 1f);
            }
        }

        /// <summary>
        /// Turns the ship smoothly toward the target, faster the closer the current speed is to the
        /// top gear's endRate. Example: currentSpeed 5 with a top endRate of 10 gives rotSpeed
        /// 0.51, and at about 60 frames a second a lerp step of roughly 0.17. The extra 0.01 lets a
        /// stopped ship still turn slowly. Ships without gears never rotate here.
        /// </summary>
        private void DoRotation (Vector3 targetPos, float extraRotationSpeed) {
            Vector3 targRelativePos = targetPos - myTrans.position;
            Quaternion lookRot = Quaternion.LookRotation(targRelativePos, myTrans.up);

            if (myTrans.rotation != lookRot && stats.movement.gears.Length > 0) {
                float rotSpeed = ((float)currentSpeed / (float)stats.movement.gears[stats.movement.gears.Length - 1].endRate) + 0.01f;
                myTrans.rotation = Quaternion.Lerp(myTrans.rotation, lookRot, extraRotationSpeed *(20.0f * rotSpeed) * Time.smoothDeltaTime);
            }
        }

        /// <summary>
        /// Each life type has its own end condition. When it is met, the model is marked dead, the
        /// end-of-life FX is spawned from the pool and Destroy is called. Lifespan types add one
        /// per call, so lifespan 100 ends the ship on its hundredth check. ReachTarget types end
        /// within half the attack range of the destination.
        /// </summary>
        private void CheckForDead () {

            switch (stats.life.type) {
                case LifeType.Lifespan:
            
                    currentLifespan++;
                    if (currentLifespan >= stats.life.lifespan) {
                        if (myModel != null) {
                            myModel.isDead = true;
                        }
                        if (stats.endOfLifeFX != null) {
                            ObjectPool.Spawn(stats.endOfLifeFX, myTrans.position, myTrans.rotation);
                        }
                     
                        Destroy();
                    }
                    break;
                case LifeType.HitPointsOrLifespan:
                    currentLifespan++;
                    if (currentLifespan >= stats.life.lifespan || currentHitPoints <= 0) {
                        if (myModel != null) {
                            myModel.isDead = true;
                        }
                        if (stats.endOfLifeFX != null) {
                            ObjectPool.Spawn(stats.endOfLifeFX, myTrans.position, myTrans.rotation);
                        }

                        Destroy();
                    }
                    break;
                case LifeType.HitPoints:
                    if (currentHitPoints <= 0) {
                        if (myModel != null) {
                            myModel.isDead = true;
                        }
                        if (stats.endOfLifeFX != null) {
                            ObjectPool.Spawn(stats.endOfLifeFX, myTrans.position, myTrans.rotation);
                        }

                        Destroy();
                    }
                    break;
                case LifeType.ReachTarget:
                    if (position.Distance(moveDestination) <= stats.attack.attackRange / 2) {
                        if (myModel != null) {
                            myModel.isDead = true;
                        }
                        if (stats.endOfLifeFX != null) {
                            ObjectPool.Spawn(stats.endOfLifeFX, myTrans.position, myTrans.rotation);
                        }

                        Destroy();
                    }
                    break;
                case LifeType.ReachTargetOrHitPoints:
                    if (position.Distance(moveDestination) <= stats.attack.attackRange / 2 || currentHitPoints <= 0) {
                        if (myModel != null) {
                            myModel.isDead = true;
                        }
                        if (stats.endOfLifeFX != null) {
                            ObjectPool.Spawn(stats.endOfLifeFX, myTrans.position, myTrans.rotation);
                        }

                        Destroy();
                    }
                    break;
            }
        }

        /// <summary>
        /// Started from SimExit: plays the model's death if there is a model, waits four seconds
        /// and then removes the whole GameObject.
        /// </summary>
        private IEnumerator DoDeath () {
            TelveVia.SpaceShipModel m = GetComponent<TelveVia.SpaceShipModel>();
            if (m != null) {
                m.Death(7f);
            }
            yield return new WaitForSeconds(4.0f);
            Object.Destroy(this.gameObject);
        }

        #endregion Per Frame Updates and Extras
    }
}
