/*
 * Cycles a random docking ship model. LoadShip destroys and unloads any previous model, picks a
 * bundle, waits for the async load, parents the instance here and starts Go. Go plays warp_in and
 * warp_out with random delays, then clears init so its loop ends and LoadShip runs again, making
 * the two coroutines alternate.
 */
using UnityEngine;
using System.Collections;

namespace TelveVia {

public class DockingShip : MonoBehaviour
{
    [AssetBundleReference(typeof(SpaceShipModel))]
    public AssetBundleReference[] ships;
    SpaceShipModel currentShip;
    string currentShipBundle;
    Animation currentAnimation;

    public Vector2 delayAtRest = new Vector2(3,18);
    public Vector2 delayWhenGone = new Vector2(8,20);
    bool init;
    int shipIdx;

    void Start() {
        StartCoroutine(LoadShip());
    }

    IEnumerator LoadShip() {
        if(currentShip != null){
            Destroy(currentShip.gameObject, 0);
            SpaceShipModel.UnloadModel(currentShipBundle);
        }

        // Seeding from the instance id and time makes separate docking ships and separate cycles
        // pick different indices. It also resets Unity's global random state for all other users.
        Random.seed = GetInstanceID() + (int)Time.time;
        shipIdx = Random.Range(0, ships.Length);
        AssetBundleReference abr = ships[shipIdx];
        currentShipBundle = abr.bundle;
        AssetBundleLoadAssetOperation op = SpaceShipModel.LoadModel(abr.bundle);

        while(!op.IsDone()){
            yield return null;
        }

        GameObject obj = op.GetAsset() as GameObject;
        if(obj != null){
            currentShip = (Instantiate(obj) as GameObject).GetComponent<SpaceShipModel>();
            currentShip.transform.SetParent(transform);
            currentShip.transform.Reset();
            currentAnimation = currentShip.GetComponentInChildren<Animation>();
            if(currentAnimation == null)
            {
                Debug.Log("<color=red>THERE IS NO ANIMATION</color>");
            }

            init = true;
            StartCoroutine(Go());
        } else {
            // On a failed load, Go is not started, so the cycle stops here.
            Debug.LogError("Could not loading docking ship from bundle: " + abr.bundle + ", named: " + abr.asset);
        }
    }

    IEnumerator Go(){
        while(init && currentShip != null){
            // Each wait is PlayClip's returned value plus a random delay, for example 2 plus a
            // rest of 10 waits 12 seconds.
            yield return new WaitForSeconds(currentShip.animAD.PlayClip("travel", "warp_in", 1, WrapMode.ClampForever) + Random.Range(delayAtRest.x, delayAtRest.y));
            yield return new WaitForSeconds(currentShip.animAD.PlayClip("travel", "warp_out", 1, WrapMode.ClampForever) + Random.Range(delayWhenGone.x, delayWhenGone.y));
            init = false;
        }

        yield return StartCoroutine(LoadShip());
    }

}

}
