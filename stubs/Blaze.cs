// Stand-in for the game-server link: there is no game server here, so it holds no connection and says
// what it is told to drop.
namespace Blaze
{
    public class Connection
    {
        static readonly Connection s_Instance = new Connection();

        public static Connection GetInstance() => s_Instance;

        public void Disconnect() => UnityEngine.Debug.Log("Connection: disconnect");

        public void ResetData() => UnityEngine.Debug.Log("Connection: reset data");
    }
}
