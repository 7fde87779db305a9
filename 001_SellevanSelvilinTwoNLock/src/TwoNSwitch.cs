namespace Sellevan.Selvilin.TwoNLock
{
	/// <summary>
	/// A switch on a 2N device.
	/// </summary>
	public enum TwoNSwitch
	{
		/// <summary>
		/// Values follow declaration order from zero, so reordering changes them.
		/// </summary>
		Switch1,
		Switch2,
		Switch3,
		Switch4
	}
}
