using System;

namespace Fenlaza.IEngine
{
	/// <summary>
	/// Immutable: every field is readonly and is set only by the internal constructors.
	/// </summary>
	public sealed class MatchResult
	{
		/// <summary>
 		/// Is returned value valid? 
 		/// </summary>
		public readonly bool Valid = false;

		/// <summary>
		/// Id of best-matched user. 
		/// </summary>
		public readonly int Id;
		
		/// <summary>
		/// Score of match. Value ranges from 0 (not similar) to 1000 (exact match). 
		/// </summary>
		public readonly int Score = 0;

		/// <summary>
		/// How many fingerprints did match. 
		/// </summary>
		public readonly int TotalMatches = 0;

		/// <summary>
		/// X-translation used to match the dvice print - only valid if Valid.
		/// </summary>
		public readonly int Dx = 0;

		/// <summary>
		/// Y-translation used to match the dvice print - only valid if Valid.
		/// </summary>
		public readonly int Dy = 0;

		/// <summary>
		/// Angular translation used to match the dvice print - only valid if Valid.
		/// </summary>
		public readonly byte Dangle = 0;

		/// <summary>
		/// Index of best-matched fingerprint in user's finger collection. Only valid, if
		/// matching procedure was invoked with AccuracyFinger option. 
		/// </summary>
		public readonly int Index = -1;

		internal MatchResult()
		{
			// nothing
		}

		/// <summary>
		/// Valid stays false and only Id is set; Score stays 0 and Index stays -1.
		/// </summary>
		internal MatchResult(int invalidId)
		{
			Id = invalidId;
		}

		internal MatchResult(int id, int score, int bestIndex)
		{
			Valid = true;
			Id = id;
			// The packed score holds the score in its low 16 bits and the match count above them.
			// For example, 0x000303E8 gives Score 1000 and TotalMatches 3.
			Score = score & 0xffff;
			TotalMatches = score >> 16;
			Index = bestIndex;
		}

		internal MatchResult(int id, int score, int bestIndex, int totalMatches)
		{
			Valid = true;
			Id = id;
			// Only the low 16 bits are kept; the count comes from totalMatches instead.
			Score = score & 0xffff;
			TotalMatches = totalMatches;
			Index = bestIndex;
		}

		internal MatchResult(int id, int score, int bestIndex, int totalMatches, int dx, int dy, byte dAngle)
		{
			Valid = true;
			Id = id;
			Score = score & 0xffff;
			TotalMatches = totalMatches;
			Index = bestIndex;
			Dx = dx;
			Dy = dy; 
			Dangle = dAngle;
		} 
	}
}
