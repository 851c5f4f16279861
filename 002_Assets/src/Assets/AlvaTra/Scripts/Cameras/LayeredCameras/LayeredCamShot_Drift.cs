/*
 * Adds slowly wandering noise to a layered camera's position, rotation, FOV and orthographic size
 * each time Modify runs. Each channel keeps its own coordinate into a one-dimensional noise
 * function. That coordinate is advanced by the channel's velocity times Time.smoothDeltaTime, so
 * the offsets change smoothly from call to call. Each sample is scaled by the channel amplitude
 * and globalAmplitudeScale and added onto whatever the CamData already holds.
 */
using UnityEngine;
using SimplexNoise;
public class LayeredCamShot_Drift : LayeredCamShotModifier
{
	/// <summary>
	/// Noise coordinate for the FOV channel; like noisePosition and noiseRotation it starts at zero
	/// and only moves while its channel's amplitude is above zero.
	/// </summary>
	private float noiseFov;
    [Tooltip("Rate of motion through noise, which in effect scales it. Make sure each number is unique")]
	public Vector3 positionVelocity = new Vector3(0.510f, 0.520f, 0.531f);
	public float positionAmplitude = 0.020f;
    [Tooltip("Rate of motion through noise, which in effect scales it. Make sure each number is unique")]
    public Vector3 rotationVelocity = new Vector3(0.531f, 0.511f, 0.520f);
	public float rotationAmplitude = 0.020f;
	public float fovVelocity = 0.500f;
	public float fovAmplitude = 0.020f;
	/// <summary>
	/// Multiplies every noise coordinate before sampling, so raising it speeds up the drift without
	/// changing its size.
	/// </summary>
	public float globalNoiseScale = 1f;
	public float globalAmplitudeScale = 1f;
	
	private Vector3 noisePosition = Vector3.zero;
	private Vector3 noiseRotation = Vector3.zero;
    
    public override int GetPriority()
    {
        return 0;
    }

    public override void Modify(ref LayeredCamMgr.CamData data)
	{
        if(!isActiveAndEnabled)
        {
            return;
        }

		if (positionAmplitude > 0)
		{
			noisePosition.x += positionVelocity.x * Time.smoothDeltaTime;
			noisePosition.y += positionVelocity.y * Time.smoothDeltaTime;
			noisePosition.z += positionVelocity.z * Time.smoothDeltaTime;
			float nx = Noise.Generate(noisePosition.x * globalNoiseScale);
			float ny = Noise.Generate(noisePosition.y * globalNoiseScale);
			float nz = Noise.Generate(noisePosition.z * globalNoiseScale);
			// With the defaults, a sample of 0.5 becomes 0.5 × 0.020 × 1 = 0.01 added to pos.x.
			nx *= positionAmplitude * globalAmplitudeScale;
			ny *= positionAmplitude * globalAmplitudeScale;
			nz *= positionAmplitude * globalAmplitudeScale;
			data.pos.x += nx;
			data.pos.y += ny;
			data.pos.z += nz;
		}
		if (rotationAmplitude > 0)
		{
            noiseRotation.x += rotationVelocity.x * Time.smoothDeltaTime;
            noiseRotation.y += rotationVelocity.y * Time.smoothDeltaTime;
			noiseRotation.z += rotationVelocity.z * Time.smoothDeltaTime;
			float rotX = Noise.Generate(noiseRotation.x * globalNoiseScale);
			float rotY = Noise.Generate(noiseRotation.y * globalNoiseScale);
			float rotZ = Noise.Generate(noiseRotation.z * globalNoiseScale);
			rotX *= rotationAmplitude * globalAmplitudeScale;
			rotY *= rotationAmplitude * globalAmplitudeScale;
			rotZ *= rotationAmplitude * globalAmplitudeScale;
			Vector3 vect = data.rot.eulerAngles;
			vect.x += rotX;
			vect.y += rotY;
			vect.z += rotZ;
			data.rot = Quaternion.Euler(vect);
		}
        if(fovAmplitude > 0)
        {
			noiseFov += fovVelocity * Time.smoothDeltaTime;
			float nFov = Noise.Generate(noiseFov * globalNoiseScale);
			nFov *= fovAmplitude * globalAmplitudeScale;
			data.FOV += nFov;
			data.orthoSize += nFov;
		}

	}
}
