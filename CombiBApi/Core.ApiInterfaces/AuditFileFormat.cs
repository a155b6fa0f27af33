/*
 * Audit export formats; the last three names are aliases that share a value with Encrypted or Txt.
 */
namespace Core.ApiInterfaces
{
    public enum AuditFileFormat
    {
        Xml,
        Txt,
        Encrypted,
        EncryptedFile = Encrypted,
        CryptedFormat = Encrypted,
        TextFile = Txt
    }
}
