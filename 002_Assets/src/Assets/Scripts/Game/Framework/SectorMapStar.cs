/*
 * Places one star system on the sector map and dresses it from that system's data. Setup copies
 * position, name, star, decorator, faction, scale and active flag, runs the visual setters, then
 * builds route lines unless memory is low. Update shows or hides those routes each frame by camera
 * distance. DisputeFX is a coroutine that replays the faction reveal, growing the territory from
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using UnityEngine;

[RequireComponent(typeof(RaycastClickable))]
public class SectorMapStar : MonoBehaviour {
	public TextMeshPro txtName;
	public MeshFilter factionLogo;

	public GameObject[] routeGOs;

	public int star;
	public int decorator;
	public string faction;
	public int scale;
	public bool active;
	public int friend;
	public MapPlaces[] mapPlaces;
	public NavMap.System system;

	public Renderer factionTerritory;
	

	/// <summary>
	/// Route lines this star created; BuildRoutes refills the list and Update toggles it.
	/// </summary>
	private List<GameObject> routes = new List<GameObject>();
	private Camera cam;

	[Header("Asset Pointers")]
	public FactionAsset[] factionAssets;
	public Mesh[] decoratorMeshes;

	[Header("Dispute FX")] 
	public GameObject resolutionParticle;


	[Header("Star Material Pointers")]
	public Renderer starRenderer;
	public Material activeMaterial;
	public Material inActiveMaterial;

	[Header("DecoratorPointers")]
	public GameObject decoratorGO;
	public MeshFilter decoratorMesh;
	public Renderer decoratorRenderer;
	public Spinner decoratorSpinner;

	public float inactiveFadeDistance = 100.0f;


	/// <summary>
	/// Routes show only while the camera is within 100 units, and nothing happens until Setup
	/// supplies a camera.
	/// </summary>
	private void Update() {
		if (cam != null) {
			float distance = Vector3.Distance(cam.transform.position, transform.position);
			bool active = distance < 100.0f;
			for(int i = 0; i < routes.Count; i++) {
				routes[i].SetActive(active);
			}
		}
	}

	public void Setup(Transform parent, int layer, NavMap.System system, List<NavMap.System> knownSystems, Camera camera, GameObject routeParent) {
		cam = camera;
		transform.SetParent(parent);
		name = system.displayName;
		transform.localPosition = new Vector3(system.x, system.y, 0f);

		txtName.text = system.displayName.ToUpper();
		star = system.star;
		decorator = system.decorator;
		faction = system.FactionToUse;
		scale = system.scale;
		gameObject.layer = layer;
		active = system.active;
		this.system = system;
		// The active flag must be set first: SetActive, SetFaction, SetPOIInterface and
		// BuildRoutes all read it.
		SetActive();
		SetStarScale();
		SetDecorator();
		SetFaction();
		SetPOIInterface();
		if (!PerformanceManager.IsLowMemory) {
			BuildRoutes(routeParent, knownSystems);
		}
	}

	public void SetPOIInterface() {
		List<NavMap.Place> systemPlaces = SystemPlaces();
		// The last slot gets the first place: with three slots and two places, slot 2 shows place
		// 0, slot 1 shows place 1 and slot 0 is hidden; an inactive system hides every slot.
		for (int i = 0; i < mapPlaces.Length; i++) {
			//Reverse the order to match direction of star
			MapPlaces place = mapPlaces[mapPlaces.Length - 1 - i];

			if (active && i < systemPlaces.Count) {
				place.Setup(systemPlaces[i]);
			} else {
				place.gameObject.SetActive(false);
			}
		}
	}

	// Find Places for this system
	private List<NavMap.Place> SystemPlaces() {
		NavMap map = Account.Instance.character.navMap;
		List<NavMap.Place> systemPlaces = map.GetPlacesForSystem(system);
		return systemPlaces;
	}

	public void BuildRoutes(GameObject parent, List<NavMap.System> systems) {
		//don't draw routes to systems if they are inactive 
		if (!active) {
			return;
		}
		
		routes.Clear();
		for(int i = 0; i < systems.Count; i++) {
			Vector3 pos = new Vector3(systems[i].x, systems[i].y, 0f);
			float distance = Vector3.Distance(pos, transform.localPosition);

			// A route is drawn only to another active system within 75 local units, using a
			// randomly picked prefab; an empty or null prefab entry skips that pair.
			if(distance < 75f && systems[i].active && system != systems[i]) { //Draw routes to any nearby star system, ignoring session/account memory
				if (routeGOs == null || routeGOs.Length == 0) {
					continue;
				}

				int random = UnityEngine.Random.Range(0, routeGOs.Length);

				GameObject prefab = routeGOs[random];
				if (prefab == null) {
					continue;
				}

				GameObject route = GameObject.Instantiate(prefab) as GameObject;

				// The route sits at the midpoint of the two stars with its up axis turned toward
				// the other star, and its height follows the gap: 50 units apart gives a y scale
				// of 1.35.
				Vector3 dir = pos - transform.localPosition;
				route.transform.position = dir * 0.5f + transform.localPosition;
				route.transform.rotation = Quaternion.FromToRotation(Vector3.up, dir);
				Vector3 newScale = route.transform.localScale;
				newScale.x = 2f;
				newScale.y = dir.magnitude * 0.027f;
				route.transform.localScale = newScale;
				route.transform.parent = parent.transform;
				route.layer = gameObject.layer;

				routes.Add(route);
			}
		}
	}

	public void SetDecorator() {
		// Index 0 and out-of-range indexes leave the decorator mesh unchanged; a mesh named with
		// "Homeworld" also starts the spinner and clears the decorator's tag.
		if(decorator > 0 && decorator < decoratorMeshes.Length) {
			Mesh mesh = decoratorMeshes[decorator];

			if(mesh.name.Contains("Homeworld")) {
				if (decoratorSpinner != null) {
					decoratorSpinner.enabled = true;
					decoratorGO.tag = "Untagged";
				}
			}
			decoratorMesh.sharedMesh = mesh;
		}
	}

	public void SetDecoratorMat(Material mat) {
		if (decoratorRenderer != null) {
			decoratorRenderer.sharedMaterial = mat;
		}
	}

	public void SetStarScale() {
		// Scale is clamped to 1..10 first, so 5 gives 0.7, 0 gives 0.3 and 50 gives 1.2.
		float clampScale = Mathf.Clamp(scale, 1, 10) * 0.1f + 0.2f;

	    Transform starTransform = starRenderer.transform;
		starTransform.localScale = new Vector3(clampScale, clampScale, clampScale);

        Transform territoryTransform = factionTerritory.transform;
        // Territory grows only past scale 60, and the amount is added to its current scale: scale
        // 80 adds 0.2 on each axis.
        float territoryScale = Mathf.Max(0.0f, scale * 0.01f - 0.6f);
        territoryTransform.localScale += new Vector3(territoryScale,territoryScale,territoryScale);
	}
		
	public GameObject LoadAsset(string name, GameObject parent) {
		GameObject source = Resources.Load(name, typeof(GameObject)) as GameObject;
		GameObject obj = GameObject.Instantiate(source) as GameObject;
		obj.transform.position = parent.transform.position;
		obj.transform.parent = parent.transform;
		//make sure the asset inherits the local scale of its parent
		obj.transform.localScale = Vector3.one;
		return obj;
	}

	public void SetActive() {
		Collider c = GetComponent<Collider>();

		if (active) {
			if (starRenderer != null) {
				starRenderer.sharedMaterial = activeMaterial;	
			}
		} else {
			if (starRenderer != null) {
				starRenderer.sharedMaterial = inActiveMaterial;	
			}

			// Inactive stars get a grey label with a fade distance on its material and lose their
			// collider, so raycasts no longer hit them.
			txtName.gameObject.GetComponent<Renderer>().enabled = true;
			txtName.color = new Color(0.3f,0.3f,0.3f, 1.0f);

			Renderer textRenderer = txtName.GetComponent<Renderer>();
			textRenderer.material.SetFloat("_Distance",inactiveFadeDistance);

			c.enabled = false;
		}

		Transform ring = transform.FindChild("widget_bigring2");
		if(ring != null) {
			Renderer ringRenderer = ring.gameObject.GetComponent<Renderer>();
			ringRenderer.enabled = active;
		}
	}

	#region Faction Assets
	[Serializable]
	public class FactionAsset {
		public string name;

		public Material decoratorMat;
		public Material territoryMat;
		public Mesh logoMesh;
		public Mesh starMesh;
	}

	public void SetFaction() {
        Renderer factionLogoRenderer = factionLogo.GetComponent<Renderer>();
        FactionAsset fAsset = null;

		// No break: if several assets share the faction name the last one wins, and no match
		// leaves the star untouched.
		for (int i = 0; i < factionAssets.Length; i++) {
			if (factionAssets[i].name == faction) {
				fAsset = factionAssets[i];
			}
		}

		if (fAsset == null) {
			return;
		}
		
		// Only active stars take the faction's star mesh; inactive ones keep their current mesh.
		if (active) {
			starRenderer.GetComponent<MeshFilter>().sharedMesh = fAsset.starMesh;
		}

		SetDecoratorMat(fAsset.decoratorMat);

		factionTerritory.sharedMaterial = fAsset.territoryMat;

		factionLogo.mesh = fAsset.logoMesh;
		factionLogoRenderer.enabled = false;

		// Neutral and disputed factions show no territory; inactive stars of other factions get
		// their logo retagged.
		if (fAsset.name == "faction_none" || fAsset.name == "faction_dispute") {
			factionTerritory.enabled = false;
		} else if (!active) {
			factionLogo.tag = "Galaxy_Faction_Inactive";
		}
    }

	public void DisputeFXSetup() {
		// Collapses the territory and hides the logo and decorator so DisputeFX can reveal them,
		// then reapplies the faction materials and meshes.
		factionTerritory.transform.localScale = Vector3.zero;

		Renderer factionLogoRenderer = factionLogo.GetComponent<Renderer>();
		factionLogoRenderer.enabled = false;

		decoratorGO.SetActive(false);

		SetFaction();
	}

	public IEnumerator DisputeFX() {
		DisputeFXSetup();

		if (resolutionParticle != null) {
			GameObject rPart = GameObject.Instantiate(resolutionParticle);
			rPart.transform.SetParent(transform);
			rPart.transform.localPosition = Vector3.zero;
			rPart.transform.rotation = Quaternion.identity;
			// The burst is parented to the star and destroyed after two seconds.
			Destroy(rPart, 2f);
		}
		
		Renderer territoryRend = factionTerritory.GetComponent<Renderer>();
		territoryRend.enabled = true;
        
        Renderer rend = factionLogo.GetComponent<Renderer>();
		
		// After a 0.2 s pause the logo and decorator appear, then the territory scales from zero
		// to 0.5 over 0.8 s of smoothed frame time and is set to 0.5 when the loop ends.
		yield return new WaitForSeconds(0.2f);

		rend.enabled = true;
		decoratorGO.SetActive(true);

		float duration = 0.8f;
		float timer = 0.0f;
		Vector3 target = new Vector3(0.5f,0.5f,0.5f);

		while (timer < duration) {
			timer += Time.smoothDeltaTime;
			factionTerritory.transform.localScale = Vector3.Lerp(Vector3.zero, target, timer / duration);
			yield return null;
		}

		factionTerritory.transform.localScale = target;
	}


	#endregion
}
