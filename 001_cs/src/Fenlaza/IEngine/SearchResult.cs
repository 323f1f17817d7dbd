using System.Collections.Generic;

namespace Fenlaza.IEngine
{
	/// <summary> Candidates found by a search. Slots holding the no-hit id (0 for database ids,
	/// -1 for in-memory indexes) are empty.
	/// </summary>
	public sealed class SearchResult
	{
		private MatchResult[] Results;
		private int InvalidId;

		internal SearchResult(int[] ids, int[] scores) : this(ids, scores, null, 0) { }

		internal SearchResult(int[] ids, int[] scores, int invalidId) : this(ids, scores, null, invalidId) { }

		internal SearchResult(int[] ids, int[] scores, int[] bestIndexes) : this(ids, scores, bestIndexes, 0) { }

		internal SearchResult(int[] ids, int[] scores, int[] bestIndexes, int invalidId)
		{
			InvalidId = invalidId;
			List<MatchResult> results = new List<MatchResult>();
			for (int i = 0; i < ids.Length; ++i)
			{
				// Slots holding the no-hit id are dropped, so Count covers only real candidates
				// and positions close up.
				if (ids[i] != invalidId)
					results.Add(new MatchResult(ids[i], scores[i], bestIndexes == null ? -1 : bestIndexes[i]));
			}
			Results = results.ToArray();
		}

		/// <summary> Number of candidates found.
		/// </summary>
		public int Count
		{
			get { return Results.Length; }
		}

		/// <summary> The candidate with the highest score; not Valid when nothing was found.
		/// </summary>
		public MatchResult Best
		{
			get
			{
				// The search starts from an invalid placeholder, so an empty result returns it
				// unchanged.
				MatchResult best = new MatchResult(InvalidId);
				foreach (MatchResult result in Results)
				{
					// A strictly greater score is required, so on a tie the earlier candidate
					// wins.
					if (!best.Valid || result.Score > best.Score)
						best = result;
				}
				return best;
			}
		}
	}
}
