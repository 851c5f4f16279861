// Stands in for ProFlares (asset store lens-flare package): the ProFlare component, keeping its settings; no flare is drawn.
using UnityEngine;

public class ProFlare : MonoBehaviour
{
	public float GlobalScale = 100f;
}
