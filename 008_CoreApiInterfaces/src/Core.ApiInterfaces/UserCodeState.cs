namespace Core.ApiInterfaces
{
    public enum UserCodeState
    {
        Active = 'I',
        Disabled = 'J',
        Deleted = 'K'
    }
}
