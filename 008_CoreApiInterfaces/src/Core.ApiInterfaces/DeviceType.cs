namespace Core.ApiInterfaces
{
    public enum DeviceType
    {
        Lock = 'B',
        InputUnit = 'A'
    }
}
