/*
 * Orders position labels such as "QB", "QB 2" and "QB 10". A regex splits each string into
 * segments. Fewer segments sort first. Then letter prefixes are compared case-insensitively and
 * trailing numbers numerically, and the whole text breaks any tie. Non-string objects are treated
 * like null, and null like empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalranor.Common.Comparers
{
	public class PositionComparer : IComparer, IComparer<string>
	{
		/// <summary>
		/// Both groups are optional, so the empty string matches too; values like "Left Tackle" or
		/// "QB2a" do not match.
		/// </summary>
		private const string Pattern = @"^([A-Za-z:]+)?(\s?\d+)?$";

		private static readonly Regex BrandRegex = new Regex(Pattern);
		private static readonly StringComparer Comparer = StringComparer.CurrentCultureIgnoreCase;

		public int Compare(object x, object y)
		{
			var xl = GetSegments(x as string).ToList();
			var yl = GetSegments(y as string).ToList();

			var max = Math.Max(xl.Count, yl.Count);

			// Segment counts decide first: "QB" yields two segments and "QB 2" yields three, so
			// "QB" sorts before "QB 2".
			if (xl.Count != yl.Count)
			{
				if (xl.Count > yl.Count)
				{
					return 1;
				}

				return -1;
			}

			for (var i = 0; i < max; i++)
			{
				var (xText, xNumber) = GetSegmentAtIndex(i, xl);
				var (yText, yNumber) = GetSegmentAtIndex(i, yl);

				// Letter parts after the whole-text segment group values by their prefix.
				if (i > 0 && xNumber == null && yNumber == null)
				{
					var prefixResult = Comparer.Compare(xText, yText);
					if (prefixResult != 0)
					{
						return prefixResult;
					}

					continue;
				}

				// Numbers are only compared where both sides have one. With both counts
				// equal, "QB 2" vs "QB 10" is decided by 2 vs 10.
				if ((xText == string.Empty ^ yText == string.Empty) || xNumber == null || yNumber == null)
				{
					continue;
				}

				// The boxed ints reach StringComparer.Compare(object, object), which defers to
				// int's IComparable, so 12 sorts after 3.
				var result = Comparer.Compare(xNumber, yNumber);
				if (result != 0)
				{
					return result;
				}
			}

			return Comparer.Compare(x, y);
		}

		public int Compare(string x, string y)
		{
			return Compare((object)x, (object)y);
		}

		private static (string, int?) GetSegmentAtIndex(int i, IReadOnlyList<(string, int?)> segments)
		{
			return i >= segments.Count ? (string.Empty, null) : segments[i];
		}

		private static IEnumerable<(string, int?)> GetSegments(string value)
		{
			value = value ?? string.Empty;
			var matches = BrandRegex.Match(value);

			if (!matches.Success)
			{
				yield return int.TryParse(value, out var i) ? (value, (int?)i) : (value, null);
			}
			else
			{
				// Group 0 is the whole match, so "QB 2" yields ("QB 2", null), ("QB", null) and
				// ("2", 2). Empty input yields no segments.
				for (var i = 0; i < matches.Groups.Count; i++)
				{
					var group = matches.Groups[i].Value;

					if (string.IsNullOrEmpty(group))
					{
						continue;
					}

					yield return int.TryParse(group, out var i2) ? (i2.ToString(), (int?)i2) : (group, null);
				}
			}
		}
	}
}
