namespace Fenlaza.IEngine
{
	/// <summary> Licence details as the engine reports them.
	/// </summary>
	public sealed class LicenseInformation
	{
		/// <summary>
		/// Licence details are held in plain public fields with no validation.
		/// </summary>
		public int userLimit;
		public int clientLimit;
		/// <summary>
		/// The expiry date is held as three separate calendar parts, not as a single date value.
		/// </summary>
		public int expirationYear;
		public int expirationMonth;
		public int expirationDay;
		public byte[] hwId;
		public byte[] clientId;
		public byte[] licenseFileLocation;
	}
}
