namespace BriveVo.K
{
	/// <summary>
	/// The values are distinct powers of two, so filters combine with bitwise OR; None is zero.
	/// </summary>
	public static class cdrAddinFilter
	{
		public const int cdrAddinFilterNone = 0;

		public const int cdrAddinFilterShapeCreated = 1;

		public const int cdrAddinFilterNew = 2;

		public const int cdrAddinFilterExecute = 4;
	}
}
