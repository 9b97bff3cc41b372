/*
 * Connection status codes 1 to 5: three failure kinds, plus connected and loading.
 */
namespace Brirarel
{
	public enum ConnectionErrors
	{
		UnknownError = 1,
		AuthorizationError = 2,
		ConnectionError = 3,
		Connected = 4,
		Loading = 5
	}
}
