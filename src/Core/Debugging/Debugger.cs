using System;

namespace Core.Debugging
{
    public static class Debugger
    {
        // The debug menu is not part of this build: nothing to set up.
        public static void Init(Type systems, object settings)
        {
        }
    }
}
