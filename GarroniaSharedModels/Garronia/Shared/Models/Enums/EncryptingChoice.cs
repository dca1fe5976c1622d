/*
 * Encryption outcomes that record whether the user or the system chose them. None is 0.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum EncryptingChoice
    {
        None = 0,
        NotEncryptUserChoice = 1,
        NotEncryptSystemChoice = 2,
        EncryptSystemChoice = 3,
        EncryptUserChoice = 4
    }
}
