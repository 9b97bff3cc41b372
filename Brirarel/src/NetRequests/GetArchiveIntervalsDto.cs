/*
 * Parameters for an archive interval request: camera sdn, registrator address and the date
 * queried.
 */
using System;

namespace Brirarel.NetRequests
{
	internal sealed class GetArchiveIntervalsDto
	{
		public GetArchiveIntervalsDto(int sdn, int address, DateTime time)
		{
			Sdn = sdn;
			Address = address;
			Time = time;
		}

		public int Sdn { get; }
		public int Address { get; }
		public DateTime Time { get; }
	}
}
