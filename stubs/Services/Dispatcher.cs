// Stand-in for the analytics service: each event is printed as one line.
using System;
using System.Text;

namespace Core.Analytics
{
    public static class Dispatcher
    {
        public class Param
        {
            public string name;
            public object value;

            public Param(string name, object value)
            {
                this.name = name;
                this.value = value;
            }
        }

        public static void SendEvent(string name, params Param[] parameters)
        {
            StringBuilder line = new StringBuilder("Analytics: ").Append(name);
            foreach (Param param in parameters)
            {
                line.Append(' ').Append(param.name).Append('=').Append(FormattableString.Invariant($"{param.value}"));
            }
            Console.WriteLine(line.ToString());
        }
    }
}
