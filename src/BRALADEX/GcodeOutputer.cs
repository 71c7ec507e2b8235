/*
 * Builds G-code text one command at a time for a two-axis machine, remembering the last commanded
 * position so moves can be written as absolute targets or as relative deltas. The setters store
 * the unit, distance mode, feed and spindle settings on public fields and return the matching
 * command. G0 and G1 then read AbsoluteMode and CurrentX/CurrentY, and they pass each Y value or Y
 * delta through Rotary.GetCode. Call SetAbsoluteOutput before any moves, because CurrentX and
 * CurrentY start at zero and relative deltas are measured from them.
 */
using System.Globalization;

namespace BRALADEX 
{
    /// <summary>
    /// Gcode输出器
    /// </summary>
    public class GcodeOutputer
    {
        /// <summary>
        /// 是否可调主轴（激光功率）
        /// </summary>
        public bool VariableSpindle;
        /// <summary>
        /// 主轴速度（激光功率）
        /// </summary>
        public double SpindleSpeed;
        /// <summary>
        /// 进给量
        /// </summary>
        public double Feed;
        /// <summary>
        /// 当前位置x
        /// </summary>
        public double CurrentX;
        /// <summary>
        /// 当前位置y
        /// </summary>
        public double CurrentY;
        /// <summary>
        /// 目标位置x
        /// </summary>
        public double TargetX;
        /// <summary>
        /// 目标位置y
        /// </summary>
        public double TargetY;
        /// <summary>
        /// 设置公英制。默认为mm
        /// </summary>
        public bool UnitMM = true;
        /// <summary>
        /// 设置绝对坐标。默认为绝对距离 
        /// </summary>
        public bool AbsoluteMode = true;
        /// <summary>
        /// 雕刻转轴Y/A轴控制器
        /// </summary>
        public RotarySetting Rotary;
        /// <summary>
        /// Gcode输出器
        /// </summary>
        /// <param name="rotary"></param>
        public GcodeOutputer(RotarySetting rotary)
        {
            // Every G0 and G1 call reads Rotary, so passing null here makes those calls throw.
            this.Rotary = rotary;
        }
        /// <summary>
        /// 设置公英制
        /// </summary>
        /// <param name="unitMM">true为mm</param>
        /// <returns>返回gcode 设置公英制代码</returns>
        public string Set_MM_Output(bool unitMM)
        {
            this.UnitMM = unitMM;
            // Only the flag and the G21 or G20 word change; coordinates passed to later moves are
            // written as given, with no unit conversion.
            if (UnitMM) return "G21\n";
            else return "G20\n";
        }
        /// <summary>
        /// 设置绝对坐标
        /// </summary>
        /// <param name="absolute">true为绝对坐标</param>
        /// <returns>返回gcode 设置绝对坐标</returns>
        public string SetAbsoluteOutput(bool absolute)
        {
            this.AbsoluteMode = absolute;
            if (absolute) return "G90\n";
            else return "G91\n";
        }
        /// <summary>
        /// 设置进给速度
        /// </summary>
        /// <param name="feed">进给速度</param>
        /// <returns>返回gcode进给速度值</returns>
        public string SetFeed(double feed)
        {
            this.Feed = feed;
            // The invariant culture keeps a period as the decimal separator whatever the machine's
            // locale, so 1500.5 becomes "G1 F1500.5\n".
            return string.Format(CultureInfo.InvariantCulture, "G1 F{0}\n", feed);
        }
        /// <summary>
        /// 设置主轴参数
        /// </summary>
        /// <param name="variableSpindle">可变主轴模式</param>
        /// <param name="spindleSpeed">主轴速度</param>
        /// <returns>返回gcode参数</returns>
        public string SetSpindle(bool variableSpindle, double spindleSpeed)
        {
            this.VariableSpindle = variableSpindle;
            this.SpindleSpeed = spindleSpeed;
            string spindleCode;
            // Variable mode writes M4 and otherwise M3, and both write the speed as an S word on a
            // following G1 line.
            if (VariableSpindle) spindleCode = string.Format(CultureInfo.InvariantCulture, "M4\nG1 S{0}\n", SpindleSpeed);
            else spindleCode = string.Format(CultureInfo.InvariantCulture, "M3\nG1 S{0}\n", SpindleSpeed);
            return spindleCode;
        }
        /// <summary>
        /// 快速移动函数
        /// </summary>
        /// <param name="x">目标x</param>
        /// <param name="y">目标y</param>
        /// <returns>返回gcode</returns>
        public string G0(double x, double y)
        {
            string code;
            if (this.AbsoluteMode)
            {
                // Absolute mode always writes X and the Rotary Y part, even when they are
                // unchanged; X keeps up to three decimals, so 12.34567 becomes "12.346" and 5.0
                // becomes "5".
                code = string.Format(CultureInfo.InvariantCulture, "G0X{0:0.###}{1}", x, this.Rotary.GetCode(y));
            }
            else
            {
                // Deltas are taken from the last commanded point, and zero deltas are left out.
                // For example, with the current point at (10,5), a target of (12,5) gives "G0X2",
                // and a target equal to the current point gives a bare "G0".
                double dx = x - this.CurrentX;
                double dy = y - this.CurrentY;
                code = "G0";
                if (dx != 0) code += string.Format(CultureInfo.InvariantCulture, "X{0:0.###}", dx);
                if (dy != 0) code += this.Rotary.GetCode(dy);
            }
            // The position is updated in both modes, so switching modes between moves still
            // measures deltas from the true last point.
            this.CurrentX = x;
            this.CurrentY = y;
            return code + "\n";
        }
        /// <summary>
        /// 直线运动函数
        /// </summary>
        /// <param name="x">目标x</param>
        /// <param name="y">目标y</param>
        /// <param name="s">激光强度0/255</param>
        /// <returns>返回gcode</returns>
        public string G1(double x, double y, double s = -1)
        {
            string code;
            if (this.AbsoluteMode)
            {
                code = string.Format(CultureInfo.InvariantCulture, "G1X{0:0.###}{1}", x, this.Rotary.GetCode(y));
                // -1 means no S word; otherwise s is rounded to a whole number, so 127.6 becomes
                // "S128".
                if(s != -1) code += string.Format(CultureInfo.InvariantCulture, "S{0:0}", s);
            }
            else
            {
                double dx = x - this.CurrentX, dy = y - this.CurrentY;
                code = "G1";
                if (dx != 0) code += string.Format(CultureInfo.InvariantCulture, "X{0:0.###}", dx);
                if (dy != 0) code += this.Rotary.GetCode(dy);
                if (s != -1) code += string.Format(CultureInfo.InvariantCulture, "S{0:0}", s);
            }
            this.CurrentX = x;
            this.CurrentY = y;
            return code + "\n";
        }
        /// <summary>
        /// 直线运动函数(带相对位移)
        /// </summary>
        /// <param name="dx">相对x</param>
        /// <param name="dy">相对y</param>
        /// <param name="s">激光强度0/255</param>
        /// <returns>返回gcode</returns>
        public string G1WithOffset(double dx, double dy, double s = -1)
        {
            // The offset is added to the tracked position and passed to G1 as an absolute target,
            // so G1 still writes relative or absolute output by AbsoluteMode; from (3,4), an
            // offset of (1,0) targets (4,4).
            return this.G1(this.CurrentX + dx, this.CurrentY + dy, s);
        }
    }
}
