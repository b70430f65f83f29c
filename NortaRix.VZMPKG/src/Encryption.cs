/*
 * Contract for the whole-array transform VZMPKGFile applies to package heads and content.
 */
namespace NortaRix.VZMPKG
{
    public interface Encryption
    {
        byte[] Encrypt(byte[] source);
        byte[] Decrypt(byte[] source);
    }    
}
