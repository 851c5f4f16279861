using DisruptorUtils;
using static JsonSerializable;
using System;
using UnityEngine;

namespace TalreRia
{
	/// <summary>
	/// Client-side representation of an individual unit of content that is serverside acknowledged,
	/// but not actually delivered to the client else where.
	/// 
	/// Serializes from a dictionary of 
	/// { archetype, symbol, count, { name }}.
	/// </summary>
	public class CommerceLayaway : ISerializable
	{
		/// <summary>
		/// Deserialized value correlates to triple in source dictionary.
		/// Type of the uninstantiated layaway content, one of:
		/// item, karma, pack, curr
		/// </summary>
		public string archetype;
		
		/// <summary>
		/// Deserialized value correlates to triple in source dictionary.
		/// Distinguishing symbol for the item. e.g. "faberge_egg_01"
		/// </summary>
		public string symbol;
		
		/// <summary>
		/// Deserialized value correlates to triple in source dictionary.
		/// Quantity of indicated layaway item.
		/// </summary>
		public int count;
		
		/// <summary>
		/// Deserialized value correlates to pair in source dictionary.
		/// Name of the layaway item.
		/// </summary>
		public string name;
		
		/// <summary>
		/// Deserialized value correlates to pair in source dictionary.
		/// Image for the layaway item.
		/// </summary>
		public ImageRef icon;
		
		#region Serialization
        
        /// <summary>
        /// Flat read of the five keys, in the order of the source dictionary. Unlike
        /// CommerceDirect, a "pack" archetype gets no pack contents here.
        /// </summary>
        public void Serialize( IStreamSerializer s )
        {
			s.Serialize( "archetype", ref archetype );
			s.Serialize( "symbol", ref symbol );
			s.Serialize( "count", ref count );
			s.Serialize( "name", ref name );
			s.Serialize( "icon", ref icon );
        }
		
		#endregion
    }	
}
