/*
 * Parameters for a PTZ command, serialized by the proxy and read back by the wrapper's command
 * handler.
 */
namespace Brirarel.NetRequests
{
	internal sealed class ExecutePtzCommandDto
	{
		/// <summary>
		/// The properties are get-only, so deserialization fills them through this constructor,
		/// whose parameter names match them.
		/// </summary>
		public ExecutePtzCommandDto(int sdn, PtzCommand command, int data)
		{
			Sdn = sdn;
			Command = command;
			Data = data;
		}

		public int Sdn { get; }
		public PtzCommand Command { get; }
		public int Data { get; }
	}
}
