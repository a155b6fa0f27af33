namespace Core.ApiInterfaces
{
    public enum AuditFileFormat
    {
        Xml,
        Txt,
        Encrypted
    }
}
