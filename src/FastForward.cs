namespace Echoes
{
	/// <summary>
	/// The fast-forward key: while it is held, units that are not walking move and animate at
	/// double speed and play their fast attack sounds.
	/// </summary>
	public static class FastForward
	{
		public static bool fastForward
		{
			get { return Inputs.KeyHeld(Inputs.Key.FastForward); }
		}
	}
}
