namespace LooperSystems
{
    // The game's systems, as named to the debugger.
    public class Systems
    {
    }
}
