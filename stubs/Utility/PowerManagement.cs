// Stand-in for the outside Utility library's PowerManagement, which asks the operating system to
// keep the machine awake during a run. This plain stand-in leaves the sleep settings alone.
namespace Utility
{
    public static class PowerManagement
    {
        public static void PreventSleep()
        {
        }

        public static void AllowSleep()
        {
        }
    }
}
