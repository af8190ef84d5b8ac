namespace BriveVo
{
	/// <summary>
	/// Plain path segment record; unset fields default to zero and T to '\0'.
	/// </summary>
	internal struct Seg
	{
		public char T;

		public double X1;

		public double Y1;

		public double X2;

		public double Y2;

		public double X;

		public double Y;
	}
}
