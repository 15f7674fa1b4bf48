/*
 * Lists how often update checks run; TimeToCheck reads it from settings.
 */
using PetReader_SW.Properties;

namespace PetReader_SW
{
    public enum Update_freq
    {
        Update_Never=0,
        Update_Weekly,
        Update_Monthly,
        Update_Always
    };
}
