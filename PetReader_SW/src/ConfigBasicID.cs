namespace PetReader_SW
{
    /// <summary>
    /// Ids of the reader's basic variables: BTS_DEVICE_ADDR is the Bluetooth partner address,
    /// BTS_CONTROL_IRQ the Bluetooth role ("1" slave, "2" master).
    /// </summary>
    public enum ConfigBasicID
    {
        BTS_DEVICE_ADDR = 309,
        BTS_CONTROL_IRQ = 331
    }
}
