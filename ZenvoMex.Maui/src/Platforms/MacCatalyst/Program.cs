using UIKit;
using Velopack;

namespace ZenvoMex.Maui;

public static class Program
{
    // The platform's entry point. Velopack handles its install and update hooks before anything
    // else runs.
    private static void Main(string[] args)
    {
        VelopackApp.Build().Run();
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
