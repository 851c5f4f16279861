// Stands in for the off-screen particles image effect (asset store): renders particles at a reduced resolution; here a camera component keeping its settings.
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class OffScreenParticleCamera : MonoBehaviour
{
	public enum Factor
	{
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8
	}

	public Factor factor = Factor.Quarter;
}
