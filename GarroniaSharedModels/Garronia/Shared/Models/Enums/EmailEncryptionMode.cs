/*
 * Encryption modes NotEncrypt, AskEncrypt and Encrypt, fixed at 0, 1 and 2.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum EmailEncryptionMode
    {
        NotEncrypt = 0,
        AskEncrypt = 1,
        Encrypt = 2
    }
}
