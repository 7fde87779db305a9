namespace Sellevan.Selvilin.TwoNLock.Licensing
{
	/// <summary>
	/// Whether the driver is licensed for use.
	/// </summary>
	public enum LicenceState
	{
		/// <summary>
		/// A live licence check has passed: the driver may be used.
		/// </summary>
		Licensed,

		/// <summary>
		/// A live licence check has failed: the driver must be withheld. This is
		/// an authoritative "no", not the same as <see cref="Unverified"/>.
		/// </summary>
		Rejected,

		/// <summary>
		/// No live check has completed either way.
		/// </summary>
		Unverified
	}
}
