/*
 * How something lasts: a LifeType with hit points and lifespan.
 */
using System;

namespace Royale
{
	[Serializable]
	public class Life
	{
		public LifeType type;
		public int hitPoints;
		public int lifespan;
	}
}
