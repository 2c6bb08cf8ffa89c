/*
 * Keeps name/value pairs in insertion order, duplicates included, and joins them into a
 * percent-escaped query string, so "a b" with "1" gives "a%20b=1".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace UnityRest
{
	public class QueryStringBuilder : List<KeyValuePair<string, string>>
	{
		public void Add(string name, string value)
		{
			Add (new KeyValuePair<string, string> (name, value));
		}

		public override string ToString ()
		{
			var strings = new List<string>();
			foreach(var p in this)
			{
				// A null key or value makes EscapeDataString throw.
				strings.Add(Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value));
			}
			return string.Join("&", strings.ToArray());
		}
	}
}
