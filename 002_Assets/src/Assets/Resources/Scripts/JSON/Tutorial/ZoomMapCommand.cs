/*
 * Opens the sector map, moves it to the serialized position using the serialized time, and
 * completes when the map's OnComplete fires.
 */
using UnityEngine;
using System;
using static JsonSerializable;

public class ZoomMapCommand : TutorialCommand
{
	public Vector2 position;
	public float time;

	public ZoomMapCommand() : base()
	{
	}

	public override void Serialize( IStreamSerializer s )
	{
		s.Serialize("position", ref position);
		s.Serialize("time", ref time);
	}

	public override void Execute( Action callback )
	{
		SectorMapPanel.Open().ToPoint(position).Time(time).OnComplete(callback).Show();
	}
}
