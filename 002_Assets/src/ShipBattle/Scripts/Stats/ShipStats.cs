/*
 * Per-ship battle statistics with private setters, filled only through the nested Reporter. The
 * Reporter creates its own ShipStats and hands it out through Collect; the percentages are
 * computed when read.
 */
using System.Text;
using UnityEngine;

namespace ShipBattle.Stats {
	public sealed class ShipStats {
		public sealed class Reporter {
			private readonly ShipStats _stats;

			internal Reporter() {
				_stats = new ShipStats();
			}

			/// <summary>
			/// The total is clamped at 0, so negative reports can lower it but not below zero;
			/// ReportAttack adds without clamping.
			/// </summary>
			public void ReportDamageDealt(int damage) {
				_stats.DamageDealt += damage;
				if (_stats.DamageDealt < 0) {
					_stats.DamageDealt = 0;
				}
			}
			
			public void ReportAttack(Log.FireEvent e) {
				_stats.DamageDealt += e.damage;
				_stats._attacks++;
				if (e.IsHit) {
					_stats._hits++;
				}

				if (e.IsCritical) {
					_stats._crits++;
				}
			}

			public void ReportShieldsRecovered(int shields) {
				// Zero or negative amounts are ignored.
				if (shields > 0) {
					_stats.ShieldsRecovered += shields;
				}
			}

			public void ReportFinalHull(int hull, int maxHull) {
				// Example: 250 of 1000 hull gives 25.
				_stats.PercentHullRemaining = Mathf.RoundToInt(100f * hull / maxHull);
			}

			public void ReportIcon(ImageRef icon) {
				_stats.Icon = icon;
			}

			/// <summary>
			/// Returns the same instance, so later reports still change it.
			/// </summary>
			public ShipStats Collect() {
				return _stats;
			} 
		}

		public  ImageRef Icon                { get; private set; }
		public  long     DamageDealt         { get; private set; }
		public  long     ShieldsRecovered    { get; private set; }
		public  int      PercentHullRemaining{ get; private set; }
		private int      _attacks;
		private int      _hits;
		private int      _crits;

		public int HitPercentage {
			get {
				// 7 hits from 9 attacks gives 77.8, which rounds to 78; with no attacks it is 0.
				return _attacks > 0 ? Mathf.RoundToInt((_hits * 100) / (float) _attacks) : 0;
			}
		}

		public int Criticals {
			get {
				return _crits;
			}
		}

		public int CriticalPercentage {
			get {
				// Measured against hits, not attacks: 2 crits from 8 hits gives 25.
				return _hits > 0 ? Mathf.RoundToInt((_crits * 100) / (float) _hits) : 0;
			}
		}

		public override string ToString() {
			var builder = new StringBuilder();
			builder.AppendFormat("DamageDealt: {0}\n", DamageDealt);
			builder.AppendFormat("ShieldsRecovered: {0}\n", ShieldsRecovered);
			builder.AppendFormat("HitPercentage: {0}\n", HitPercentage);
			builder.AppendFormat("PercentHullRemaining: {0}\n", PercentHullRemaining);
			builder.AppendFormat("CriticalPercentage: {0}\n", CriticalPercentage);
			builder.AppendFormat("Criticals: {0}", Criticals);
			return builder.ToString();
		}
	}
}
