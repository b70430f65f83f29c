// Stand-in for EasyWMI (not served): the wmic aliases the launcher queries.
namespace EasyWMI
{
    public enum WMI_ALIAS
    {
        OPERATING_SYSTEM,
        CPU,
        PHYSICAL_MEMORY,
        OS_MEMORY,
        GPU,
        SOUND_DEVICE,
        DESKTOP_MONITOR
    }
}
