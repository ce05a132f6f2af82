// Stand-in for the Android bridge: "200" is a rewarded video, "50"/"300" purchases (never paid), other codes pings.
using System;
using Core.Utils;

public class CallAndroidHelper : MonoSingleton<CallAndroidHelper>
{
    public class Product
    {
        public string ID;
        public Action action;
    }

    public static event Action<string> GetProductEve;

    public bool RemoveAd;
    public bool _Canvans;

    // A paid purchase would run the product's action and raise GetProductEve; none is paid here.
    public void AddProuct(Product product)
    {
    }

    public void LoadCanVans()
    {
        _Canvans = true;
    }

    public void CallAndroid(string code, Action<string> callback = null)
    {
        if (code == "200")
        {
            Console.WriteLine("Android: rewarded video watched");
            if (callback != null)
            {
                callback(code);
            }
        }
        else if (code == "50" || code == "300")
        {
            Console.WriteLine("Android: purchase " + code + " refused (not paid)");
        }
    }
}
