// Stand-in for the game server connection: nothing is fetched; network loss follows the device's reachability.
using Core.Utils;
using UnityEngine;

public class LooperServer : MonoSingleton<LooperServer>
{
}

namespace Evrario
{
    public class Server : MonoSingleton<Server>
    {
        public bool NetworkLoss
        {
            get { return Application.internetReachability == NetworkReachability.NotReachable; }
        }
    }
}
