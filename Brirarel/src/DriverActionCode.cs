namespace Brirarel
{
	/// <summary>
	/// Driver level action codes; PlayArchive has the same value as CamActionCode.ShowArchive.
	/// </summary>
	public static class DriverActionCode
	{
		public const int ShowConfig = 0x1;
		public const int ShowAll = 0x2;
		public const int SelectAll = 0x3;
		public const int CloseAll = 0x4;
		public const int PlayArchive = 0x57;
	}
}
