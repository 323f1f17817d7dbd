namespace Fenlaza.IEngine
{
    /// <summary>
    /// Result containing three fields joined with the associated score at the characterization procedure
    /// </summary>
    public sealed class CharacterizeScoreResult
    {
        /// <summary>
        /// log-likelihood ratio 
        /// </summary>
        public double llr;

        /// <summary>
        /// False Acceptance Rate
        /// </summary>
        public double far;

        /// <summary>
        /// False Rejection Rate
        /// </summary>
        public double frr;

        /// <summary>
        /// Internal constructor, so only code inside this assembly creates results; callers
        /// elsewhere receive them already filled in.
        /// </summary>
        internal CharacterizeScoreResult()
        {
        }
    }
}
