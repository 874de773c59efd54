/*
 * Lists LED device categories as distinct bit values: 1, 2, 4, 8, 16 and 32.
 */
namespace Mouse_Firmware_Multiple_Update.Model
{
    class Led
    {
        /// <summary>
        /// Led的类型，表示此控制器控制哪类灯光设备
        /// </summary>
        public enum LedType
        {
            VGA = 1,
            KEYBOARD = 2,
            MOUSE = 4,
            COOLER = 8,
            POWER = 16,
            PERIPHERY = 32,
        }
    }
}
