/*
 * Fits a Catmull-Rom curve through control points, samples it into a polyline and answers queries
 * by travelled distance. SetPoints repeats the first and last control points as end tangents,
 * samples every segment and fills distanceToT with the cumulative length at each sample. Queries
 * pass a searchIndex by reference, which is stepped from its last value, so sequential queries
 * along the curve stay cheap. Results interpolate linearly between the two bracketing samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CatmulRomSplineData
{
	/// <summary>
	/// Example: distanceToT [0, 1, 3, 6], target 2, searchIndex 0. The forward walk stops at index
	/// 1 because sample 2 lies at 3, so TR = (2 - 1) / (3 - 1) = 0.5 between points[1] and
	/// points[2].
	/// </summary>
	private void PointsForDistance (float targetDistance, out Vector3 start, out Vector3 end, out float TR, ref int searchIndex)
	{
		if (points.Length < 4) {
			start = Vector3.zero;
			end = Vector3.zero;
			TR = 0;
			return;
		}

		int numDistSamples = this.distanceToT.Length;
	
		float totalDist = totalDistance;

		// Past either end, the nearest end sample is returned with TR 0, and searchIndex is left
		// as it was.
		if (targetDistance >= totalDist) {
			start = points [points.Length - 1];
			end = start;
			TR = 0;
			return;			
		}
		
		if (targetDistance <= 0) {
			start = points [0];
			end = start;
			TR = 0;
			return;			
		}

		searchIndex = Mathf.Clamp (searchIndex, 0, numDistSamples - 1);
			
	
		float targetDist = distanceToT [searchIndex];
		
		// Walk back while the hint lies past the target, then forward while the next sample is
		// still below it. This leaves the last sample at or before the target.
		while (targetDist > targetDistance && searchIndex > 0) {
			searchIndex--;
			targetDist = distanceToT [searchIndex];
		}
			
		while (targetDist < targetDistance && searchIndex < distanceToT.Length - 1) {
			float nextDist = distanceToT [searchIndex + 1];
			if (nextDist < targetDistance) {
				searchIndex++;
			} else {
				break;
			}
		}	

		float prevDist = distanceToT [searchIndex];
		float nextDist2 = totalDist;

		if (searchIndex < numDistSamples - 2) {
			nextDist2 = distanceToT [searchIndex + 1];
		}
			
		TR = (targetDistance - prevDist) / (nextDist2 - prevDist);
			
		start = points [searchIndex];
			
		if (searchIndex < points.Length - 1) {
			end = points [searchIndex + 1];
		} else {
			end = points [searchIndex];
		}
			
			
	}
	
	/// <summary>
	/// distanceToT is private and unmarked, so Unity does not serialize it; SetPoints must run
	/// after loading, before any distance query.
	/// </summary>
	public float totalDistance { 
		get { 
			return this.distanceToT [this.distanceToT.Length - 1];
		}
	}
	
	public Vector3 GetPointForDistance (float targetDistance, ref int searchIndex)
	{
			
		Vector3 start;
		Vector3 end;
		float TR;
		PointsForDistance (targetDistance, out start, out end, out TR, ref searchIndex);
		return Vector3.Lerp (start, end, TR);
	}
	
	public void GetPositionWithRotationBanking (float targetDistance, ref int searchIndex, float lookAhead, Vector3 forward, out Vector3 position, ref Quaternion rotation, out float bankingVelocity)
	{
		Vector3 curPoint = GetPointForDistance (targetDistance, ref searchIndex);
		position = curPoint;
		
		int beginLook = searchIndex;
		int endLook = searchIndex;

		GetPointForDistance (targetDistance + lookAhead, ref endLook);
				
		Vector3 lastRot = rotation.eulerAngles;
		
		// When the look-ahead falls in the same sample gap, widen to a neighbouring sample so the
		// direction has length: forward by one if possible, else back by one.
		if (beginLook == endLook) {
			if (searchIndex < points.Length - 2)
				endLook++;
			else if (beginLook > 0)
				beginLook--;
		}
		
		
		Vector3 lookPoint = points [beginLook];
		Vector3 lookTargetPoint = points [endLook];
	
		lastRot = Quaternion.LookRotation ((lookTargetPoint - lookPoint).normalized).eulerAngles;
				

		// Vector3.Angle is unsigned, 0 to 180. The sign comes from the cross product: with a +z
		// forward, a direction toward +x gives cross.y > 0 and so a negative value.
		float dif = Vector3.Angle (forward, (lookTargetPoint - lookPoint).normalized);
		
		Vector3 cross = Vector3.Cross (forward, (lookTargetPoint - lookPoint).normalized);			
		
	
		// Roll is dropped so the rotation only pitches and yaws; the turn amount is returned
		// separately as bankingVelocity.
		lastRot.z = 0;
		rotation = Quaternion.Euler (lastRot);
	

		
	
		if (cross.y > 0)
			dif = -dif;
			
	
		bankingVelocity = dif;
	}

	private float[] distanceToT;
	public Vector3[] points;
	
	public Vector3[] originalControlPoints;
	
	/// <summary>
	/// Needs at least two control points and samples of at least 1. Example: 3 control points and
	/// samples 10 give 5 padded points, then 2 segments of 10 samples plus the final point, 21
	/// points.
	/// </summary>
	public void SetPoints (Vector3[] pnts, int samples)
	{	
		originalControlPoints = new Vector3[pnts.Length];
		System.Array.Copy (pnts, originalControlPoints, pnts.Length);
	
		Vector3[] useableControlPoints = new Vector3[pnts.Length + 2];
	
		useableControlPoints [0] = pnts [0];
	
		System.Array.Copy (pnts, 0, useableControlPoints, 1, pnts.Length);
	
		useableControlPoints [useableControlPoints.Length - 1] = pnts [pnts.Length - 1];
	
		points = null;
		CatmullRom (useableControlPoints, out points, samples);
	
		distanceToT = new float[points.Length];
	
		// Summed in double so rounding does not build up over many samples.
		double totalDistance = 0;
		
		Vector3 prevPoint = points [0];
	
		distanceToT [0] = 0;
	
		for (int i = 1; i < points.Length; ++i) {
		
			Vector3 curPoint = points [i];	
		
			totalDistance += Vector3.Distance (prevPoint, curPoint);
			
			prevPoint = curPoint;
			
			distanceToT [i] = (float)totalDistance;
		}
	}
	
	
	private bool CatmullRom (Vector3[] inCoordinates, out Vector3[] outCoordinates, int samples)
	{
	
		if (inCoordinates.Length < 4) {
			outCoordinates = null;
			return false;
		}

		List<Vector3> curve = new List<Vector3> (inCoordinates.Length * samples);

		// Segment i runs from inCoordinates[i] to [i + 1] with t = j / samples. That stops short
		// of 1, so shared end points are not added twice; the very last point is appended after
		// the loop.
		for (int i = 1; i < inCoordinates.Length - 2; ++i) {
			for (int j = 0; j < samples; ++j)
				curve.Add (PointOnCurve (inCoordinates [i - 1], inCoordinates [i], inCoordinates [i + 1], inCoordinates [i + 2], 1.0f / samples * j));
			
		}
		//Add last point
		curve.Add (inCoordinates [inCoordinates.Length - 2]);
		outCoordinates = curve.ToArray ();

		return true;
	}
	
	
	private Vector3 PointOnCurve (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		
		Vector3 res = new Vector3 ();
		
		
		// Uniform Catmull-Rom weights: at t = 0 they are (0, 1, 0, 0), giving p1, and at t = 1
		// they are (0, 0, 1, 0), giving p2.
		float a = ((-t + 2) * t - 1) * t * 0.5f;
		float b = ((3 * t - 5) * t * t + 2) * 0.5f;
		float c = ((-3 * t + 4) * t + 1) * t * 0.5f;
		float d = ((t - 1) * t * t) * 0.5f;
		
		
		res.x = p0.x * a + p1.x * b + p2.x * c + p3.x * d;
		res.y = p0.y * a + p1.y * b + p2.y * c + p3.y * d;
		res.z = p0.z * a + p1.z * b + p2.z * c + p3.z * d;
		
		return res;
		
	}
}

public class CatmulRomSpline : MonoBehaviour
{
	public CatmulRomSplineData data = new CatmulRomSplineData ();	
}
