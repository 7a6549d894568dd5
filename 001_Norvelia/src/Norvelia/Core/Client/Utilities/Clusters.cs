/*
 * Maps val to letters by indexing chars with val mod 52 and subtracting 52 until val is not
 * positive: 55 gives dd, and zero or less gives no letters.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.TCP;

namespace Norvelia.Core.Client.Utilities
{
	public static class Clusters
	{
		const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public static string IntToAlpha( int val )
		{
			string result = "";

			for ( ; val > 0; val -= chars.Length )
			{
				result += chars[val % chars.Length].ToString();
			}
	
			return result;
		}

	}
}
