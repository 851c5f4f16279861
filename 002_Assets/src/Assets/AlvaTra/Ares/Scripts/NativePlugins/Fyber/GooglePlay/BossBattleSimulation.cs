/*
 * Runs a small flocking space battle: one boss ship and a number of allied ships whose positions
 * are integrated each frame and copied onto scene objects, plus a smoothed camera that follows
 * them. init must run once, before update, because it builds the ship list, sets player_ship and
 * boss_ship and scales the force constants. Each update computes pairwise forces, pulls stray
 * ships inward, turns forces into momentum, moves ships, moves the camera and only then writes
 * positions to each rep. Every ShipState therefore needs rep and camera assigned before the first
 * update, and the camera reads positions applied in the previous frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossBattleSimulation {
  public List<ShipState> ships = new List<ShipState>();
  public ShipState player_ship;
  public ShipState boss_ship;
  public GameObject camera;
  public bool staticCam;

  public Vector3 positionalOffSet = new Vector3(0,0,0);
  public float initialDistanceFromBoss = 15.0f;
  /// <summary>
  /// These constants are multiplied by 200 inside init, so each extra init call scales them again;
  /// after one call they are -400, -100 and 2000.
  /// </summary>
  float enemyAttraction=-2f;
  float allyAttraction=-0.5f;
  float collisionRepulsion  =10.0f;
  ShakePoint camTarget = new ShakePoint();
  ShakePoint camBase = new ShakePoint();
  Vector3 camBaseOffset = new Vector3(0, 0.4f, 0);
  public Vector3 staticCamPosition = new Vector3(0,0,0);

  /// <summary>
  /// count includes the boss, so count - 1 allies are created, and count must be at least 2 for
  /// ships[1] to exist. Allies share spawn direction and momentum in consecutive blocks of five,
  /// while the squad label is i mod 5, so ships 0 and 5 share squad A0.
  /// </summary>
  public void init(int count) {
    float scaler = 200.0f;
    enemyAttraction *= scaler;
    allyAttraction *= scaler;
    collisionRepulsion *=scaler;

    ships.Add(boss_ship = new ShipState("B", "nme", 1.0f));
    // The y component is divided by 5 to keep spawns close to a flat plane.
    Vector3 spawnPoint = new Vector3(Random.value*2f-1f,(Random.value*2f-1f)/5f,Random.value*2f-1f) ;
    Vector3 sharedMomentum = new Vector3(Random.value*2f-1f,(Random.value*2f-1f)/5f,Random.value*2f-1f);
    sharedMomentum.Normalize();
    sharedMomentum *= initialDistanceFromBoss;
    // The normalized direction is scaled by 15 and then by 100, so the camera starts about 1500
    // units away and lerps in.
    camBase.current = sharedMomentum* 20.0f  * 5.0f ;

    Vector3 squadMomentum = new Vector3(Random.value*2f-1f,Random.value*2f-1f,Random.value*2f-1f)*5f;
    for (int i = 0; i < count - 1; i++) {
      ShipState ss = new ShipState("A","A"+(i%5), 1.0f);
      if (i%5 == 0) spawnPoint = new Vector3(Random.value*2f-1f,(Random.value*2f-1f)/5f,Random.value*2f-1f);
      if (i%5 == 0) squadMomentum = new Vector3(Random.value*2f-1f,Random.value*2f-1f,Random.value*2f-1f)/2f;
      spawnPoint.Normalize();
      spawnPoint *= initialDistanceFromBoss;
      ss.position = spawnPoint;
      // Spreads allies along x by index, for example i = 0 gives -10 and i = 4 gives +10.
      ss.position.x += i*5-10;
      ss.momentum = squadMomentum;
      if(i > 5) ss.speed = 0.5f;
      if (i == 9) ss.maxSpeed = 30.0f;
      if (i == 9) ss.speed = 20.0f;
      ships.Add(ss);
    }
    player_ship = ships[1];
    boss_ship.maxDistanceOut = 10.0f;
    boss_ship.speed = 0.1f;
    boss_ship.safeDistance = 13.5f;
  }

  public void update(float time) {
    // About once per thousand updates, the boss gets a random kick of maxSpeed length, which
    // applyForces later clamps.
    if(Random.value < 0.001) boss_ship.momentum+=(Random.onUnitSphere * boss_ship.maxSpeed);
    processForces(time);
    constrain(time);
    applyForces(time);
    moveShips(time);
    adjustCamera(time);
    foreach (ShipState ss in ships) ss.apply();
  }
  /// <summary>
  /// The ship is within b's safeDistance, so a gets a sideways steer scaled by
  /// magnitude/safeDistance. For the boss, 13.5 at 6.75 gives 0.5. Otherwise enemies pull by
  /// -400/d² along the vector from b to a, so 10 apart gives 4 toward b. Ships not avoiding
  /// anything also get a cruise term along their heading.
  /// </summary>
  public void processForces(float time) {

    foreach (ShipState a in ships) {
      a.currentForce = new Vector3(0.0f, 0.0f, 0.0f);
      a.collisionFlag = false;
      foreach (ShipState b in ships) {
        if (a == b) continue;
        Vector3 delta = a.position - b.position;
        float magnitude = delta.magnitude;
        Vector3 norm = delta.normalized;
        Vector3 force = new Vector3(0f, 0f, 0f);
        // a avoidance
        if(magnitude < b.safeDistance) { 
          a.collisionFlag = true; 
          Quaternion orientation = Quaternion.LookRotation(a.momentum * -1.0f);
          Vector3 avoidance = orientation*Vector3.left * (1.0f- ((b.safeDistance-magnitude)/b.safeDistance) )* 1.0f;
          a.currentForce+=avoidance;
        }
        else {
          if(a.team != b.team)  force += norm * (enemyAttraction/magnitude/magnitude);
          else if(a.squad == b.squad) force = norm * (allyAttraction/magnitude/magnitude);
        }
        a.currentForce+=force;
      }
      if(!a.collisionFlag) a.currentForce += a.momentum.normalized*a.maxSpeed;
    }
  }

  public void applyForces(float time) {
    foreach (ShipState a in ships) {
      // Averaging this frame's force with the last one smooths the change. The boss's speed of 0.1
      // makes it react slowly.
      Vector3 s = (a.currentForce + a.prevForce)/2f;
      a.momentum += s * time * a.speed;
      // Clamps the length to maxSpeed, so momentum never exceeds it after this step.
      if(a.momentum.magnitude > a.maxSpeed)  a.momentum = a.momentum.normalized*a.maxSpeed;
      a.prevForce = a.currentForce;
    }
  }
  public void moveShips(float time) {
    foreach (ShipState a in ships) {
      a.position += a.momentum*time;
      Quaternion orientation = Quaternion.LookRotation(a.momentum);
      // The boss's orientation is never changed here and keeps its starting value.
      if(a != boss_ship) a.orientation = Quaternion.Slerp(a.orientation,orientation,time*10);
    }
  }

  /// <summary>
  /// Runs before applyForces, so a ship beyond maxDistanceOut (10 for the boss, 40 otherwise) loses
  /// its momentum and gets an inward pull of speed/3 that is integrated the same frame.
  /// </summary>
  public void constrain(float time) {
    foreach (ShipState a in ships) {
      float distanceOut = a.position.magnitude;
      if(distanceOut > a.maxDistanceOut) {
        a.momentum *=0f;
        a.currentForce += -a.position.normalized*a.speed/3f;
      }
    }
  }

  //View
  public void adjustCamera(float time){
    //CAMERA BASE
    Vector3 camBasisvector = (player_ship.rep.transform.localPosition - boss_ship.rep.transform.localPosition);
    if(staticCam) camBasisvector = staticCamPosition*ShipState.scale - boss_ship.rep.transform.localPosition;

    // Lengthens the boss-to-player vector by 2 units, so a length of 8 becomes 10, keeping the
    // camera behind the player.
    camBasisvector *= (camBasisvector.magnitude+2.0f)/camBasisvector.magnitude;
    camBasisvector += boss_ship.rep.transform.localPosition;
    camBasisvector += camBaseOffset;

    // time * 5 here and *5 inside ShakePoint give a lerp factor of 25·time; the look target uses
    // 5·time.
    camera.transform.localPosition = camBase.update(camBasisvector, time * 5.0f);
    camera.transform.LookAt(camTarget.update(boss_ship.rep.transform.position,time));

  }
}

public class ShipState {
  /// <summary>
  /// Converts simulation units to local scene units in apply.
  /// </summary>
  public static float scale = 2.0f;
  public string team;
  public string squad;
  public bool collisionFlag;
  public GameObject rep;
  public Quaternion orientation = Quaternion.identity;
  public Vector3 momentum = new Vector3(0f, 0f, 0f);
  public Vector3 currentForce = new Vector3(0f, 0f, 0f);
  public Vector3 prevForce = new Vector3(0f, 0f, 0f);
  public Vector3 thrust = new Vector3(0f, 0f, 0f);
  public float size = 1.0f;
  public float maxDistanceOut = 40.0f;
  public Vector3 position = new Vector3(0f, 0f, 0f);
  public float speed = 3f;
  public float maxSpeed = 12.0f;
  public float safeDistance = 5f;
  public ShipState(string team_,string squad_, float size_) {
    team=team_;
    size=size_;
    squad = squad_;
  }
  public void apply() {
    rep.transform.rotation = orientation;
    rep.transform.localPosition = position * scale;
  }
}

public class ShakePoint {
  public Vector3 target;
  public Vector3 current = new Vector3(0f, 0f, 0f);

  public Vector3 update(Vector3 t, float time) {
    target = t;
    // Exponential smoothing: at 60 updates per second, time 1/60 moves current about 8% of the way
    // per call, and factors of 1 or more snap to the target.
    current = Vector3.Lerp(current, target, time * 5.0f);
    return current;
  }
}
