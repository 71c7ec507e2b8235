namespace BRALADEX
{
    /// <summary>
    /// The device's own settings that Command.GenerateSettingCommand sends, one byte each.
    /// </summary>
    public class Setting
    {
        public byte carvingTime;
        public byte pwmValue;
        public byte weakLevel;
        public byte senseLevel;
        public byte fastMode;
    }
}
