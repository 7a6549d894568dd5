// Stand-in for the game's servers: what the socket answers.
namespace Norvelia.StandIn.Server
{
    public partial class StandInServer
    {
        private void OnFrame(Connection connection, byte[] body)
        {
            connection.Send(body);
        }

        private void OnClosed(Connection connection)
        {
        }

        private void StartWeb(int port)
        {
        }

        private void StopWeb()
        {
        }
    }
}
