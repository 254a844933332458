/*
 * Process-wide flags that are set while the program or the service is updating.
 */
namespace Velsatec.Application.Service.Common
{
    public static class IsUpdating
    {
        public static bool IsAppUpdating { get; set; }

        public static bool IsServiceUpdating { get; set; }
    }
}
