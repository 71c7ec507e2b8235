/*
 * Builds the byte frames sent to the device over the serial port. Every frame starts with 0xFF
 * 0xAA, then a byte holding the length of the whole frame, then a command group byte and a second
 * fixed byte, then the payload, and it ends with 0x55. The generator methods turn settings, image
 * placement and baud rates into such frames. They put multi-byte numbers high byte first. The
 * fixed frames at the end of the class need no arguments.
 */
namespace BRALADEX
{
    public static class Command
    {
        public static byte[] GenerateSettingCommand(Setting setting)
        {
            byte[] ret = new byte[11]; //自定义功能设置
            ret[0] = 0xFF;
            ret[1] = 0xAA;
            // The length byte counts the whole frame, header and trailing 0x55 included, so it is
            // 11 here.
            ret[2] = (byte)ret.Length;
            ret[3] = 3; //系统设置
            ret[4] = 1;
            ret[5] = setting.carvingTime; //默认雕刻次数
            ret[6] = setting.pwmValue; //默认pwm值
            ret[7] = setting.weakLevel; //默认弱激光
            ret[8] = setting.senseLevel; //防误触 根据定位模式设置
            ret[9] = setting.fastMode; //默认是否开启超速
            ret[10] = 0x55;
            return ret;
        }

        public static byte[] GenerateSendNewImageCommand(char mode, short offsetX, short offsetY, short width, short height, int length, short realWight)
        {
            // The length byte 22 is the sum of six header bytes, 15 payload bytes and the final
            // 0x55. A caller with offsetX 300 (0x012C) gets the bytes 0x01 0x2C. Only the low byte
            // of mode is kept.
            return new byte[]{0xFF,0xAA,22,4,2,1,
                (byte)mode,
                (byte)(offsetX>>8),(byte)offsetX,
                (byte)(offsetY>>8),(byte)offsetY,
                (byte)(width >> 8) , (byte)width , 
                (byte)(height>>8) , (byte)height,
                (byte) (length >>24), (byte)(length >>16), (byte)(length >> 8), (byte)length ,
                (byte)(realWight >>8) , (byte)realWight,
                0x55
            };
        }

        public static byte[] GenerateLocationCommand(byte mode, byte type, int x, int y, int width, int height)
        {
            // The int coordinates and sizes are cut to their low 16 bits; a width of 70000 goes
            // out as 70000 - 65536 = 4464.
            return new byte[] {0xFF,0xAA,16,5,1,mode,
                type ,
                (byte)(x>>8),(byte)x,
                (byte)(y>>8),(byte)y,
                (byte)(width>>8) , (byte)width,
                (byte)(height>>8) , (byte)height,
                0x55
            };
        }


        public static byte[] GenerateChangeBaudrateCommand(int newBaudrate)
        {
            byte[] ret = new byte[10];
            ret[0] = 0xff;
            ret[1] = 0xAA;
            ret[2] = (byte)ret.Length;
            ret[3] = 0x06;
            ret[4] = 1;
            // The baud rate goes out high byte first, so 115200 (0x0001C200) becomes 0x00 0x01
            // 0xC2 0x00.
            ret[5] = (byte)(newBaudrate >> 24);
            ret[6] = (byte)(newBaudrate >> 16);
            ret[7] = (byte)(newBaudrate >> 8);
            ret[8] = (byte)newBaudrate;
            ret[9] = 0x55;
            return ret;
        }

        /// <summary>
        /// 串口验证命令
        /// </summary>
        public readonly static byte[] cmdVerify = new byte[] { 0xFF, 0xAA, 8, 1, 1, 0x5A, 0xA5, 0x55 };

        /// <summary>
        /// 雕刻暂停指令
        /// </summary>
        public readonly static byte[] cmdPause = new byte[] { 0xff, 0xAA, 8, 0x02, 1, 0x01, 0x00, 0x55 };

        /// <summary>
        /// 雕刻继续
        /// </summary>
        public readonly static byte[] cmdResume = new byte[] { 0xff, 0xAA, 8, 0x02, 1, 0x01, 0x01, 0x55 };

        /// <summary>
        /// 退出Running
        /// </summary>
        public readonly static byte[] cmdIdle = new byte[] { 0xff, 0xAA, 8, 0x02, 1, 0x01, 0x02, 0x55 };
    }
}
