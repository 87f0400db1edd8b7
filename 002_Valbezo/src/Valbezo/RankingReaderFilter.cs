/*
 * Which players (Population) over which time span (Span) a leaderboard page covers. Two filters
 * are equal when both members are.
 */
namespace Valbezo
{
	/// <summary>
	/// Equal filters must give equal hashes, so the hash is built from the same two members Equals
	/// compares. For example, population 2 and span 1 give 2 * 16 + 1 = 33. Collisions between
	/// unequal filters are allowed.
	/// </summary>
	public class RankingReaderFilter
	{
		private ERankingReaderPopulationFilter _population;
		private ERankingReaderSpanFilter _span;

		public RankingReaderFilter(ERankingReaderPopulationFilter population, ERankingReaderSpanFilter span)
		{
			_population = population;
			_span = span;
		}

		public ERankingReaderPopulationFilter Population { get { return _population; } }
		public ERankingReaderSpanFilter Span { get { return _span; } }

		#region Equality
		public override bool Equals(object obj)
		{
			RankingReaderFilter other = obj as RankingReaderFilter;
			return !ReferenceEquals(other, null) && other._population == _population && other._span == _span;
		}

		public override int GetHashCode()
		{
			return ((int)_population * 16) + (int)_span;
		}

		public static bool operator ==(RankingReaderFilter a, RankingReaderFilter b)
		{
			// A null left side compares by reference, so two nulls are equal and null never equals
			// a filter. Otherwise Equals decides, and it returns false for a null or non-filter
			// right side.
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(RankingReaderFilter a, RankingReaderFilter b)
		{
			return !(a == b);
		}
		#endregion
	}
}
