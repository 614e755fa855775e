/*
 * Two device kinds; by default numbering Software is 0 and MachineControlling is 1.
 */
namespace Types
{
    public enum eDeviceType
    {
        Software,
        MachineControlling,
    }
}
