namespace DeviceDriver
{
	public partial class CAttrVarEnums
	{
		/// <summary>
		/// Marks the enum items with the given values valid (bValid) or not valid and tells the observers when a flag changed.
		/// </summary>
		/// <param name="bValid">true: the items become selectable (ilfValid), false: not.</param>
		/// <param name="itemValues">Values of the items concerned.</param>
		protected void SetFlags(bool bValid, params int[] itemValues)
		{
			bool bChanged = false;
			for (ushort i = 0; i < _aItemFlags.Length; i++)
			{
				if (System.Array.IndexOf(itemValues, (int)GetItem_Value(i)) >= 0)
				{
					Types.tListItemFlags flags = bValid ? _aItemFlags[i] | Types.tListItemFlags.ilfValid : _aItemFlags[i] & ~Types.tListItemFlags.ilfValid;
					// Gathered over all matching items so observers get at most one FireUpdate,
					// and none when every flag already had the requested state.
					bChanged |= flags != _aItemFlags[i];
					_aItemFlags[i] = flags;
				}
			}
			if (bChanged)
				FireUpdate();
		}
	}
}
