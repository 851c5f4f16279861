// Stand-in for the game server: an area of its handlers (Handlers/*.cs), registered when the server is made.
namespace Stubs.Server
{
	public interface IArea
	{
		void Register(GameServer server);
	}
}
