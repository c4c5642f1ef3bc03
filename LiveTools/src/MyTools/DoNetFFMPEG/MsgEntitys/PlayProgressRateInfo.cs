/*
 * Turns one ffplay status line into a PlayProgressRateInfo, or returns null when the line is not a
 * status line. The timestamp, the A-V/M-A/M-V value and fd become numbers, while aq, vq and sq
 * stay as raw text tokens. The parser never sets FileName.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace MyTools.DoNetFFMPEG.MsgEntitys
{
    /// <summary>
    /// 播放进度消息
    /// </summary>
    public class PlayProgressRateInfo
    {
        #region ffmpeg基本参数
        /// <summary>
        /// 输出流时长信息
        /// </summary>
        public double Timestamp { get; set; }

        /// <summary>
        /// 输出流音频/视频时长差值
        /// </summary>
        public double AudioVolume { get; set; }

        /// <summary>
        /// 处理帧数
        /// </summary>
        public int FrameCount { get; set; }
        #endregion

        #region 自拓展ffmpeg参数
        /// <summary>
        /// 输出流瞬时比特率
        /// </summary>
        public string AudioQuality { get; set; }

        /// <summary>
        /// 输出流瞬时帧率
        /// </summary>
        public string VideoQuality { get; set; }

        /// <summary>
        /// 源视频/音频大小
        /// </summary>
        public string StreamQuality { get; set; }

        /// <summary>
        /// 当前播放文件名
        /// </summary>
        public string FileName { get; set; }
        #endregion

        /// <summary>
        /// ffplay的状态行，如 "  12.34 A-V:  0.005 fd=   2 aq=   23KB vq=  345KB sq=    0B f=0/0"，只有一路流时为 M-A: 或 M-V:
        /// </summary>
        private static readonly Regex ProgressRateRegex = new Regex(
            @"^\s*(?<ts>[-+]?\d+(?:\.\d+)?)\s+(?:A-V|M-A|M-V):\s*(?<av>[-+]?\d+(?:\.\d+)?)\s+fd=\s*(?<fd>-?\d+)\s+aq=\s*(?<aq>\S+)\s+vq=\s*(?<vq>\S+)\s+sq=\s*(?<sq>\S+)");

        /// <summary>
        /// 根据ffmpeg的播放进度日志创建实体
        /// </summary>
        /// <param name="progressRateMsg"></param>
        /// <returns>不是状态行时为null</returns>
        public static PlayProgressRateInfo CreatePlayProgressRate(string progressRateMsg)
        {
            // A null message is matched as an empty string, so it gives null instead of throwing.
            // The ^ anchor means the timestamp must start the line after optional whitespace, and
            // any trailing text such as f=0/0 is ignored.
            Match match = ProgressRateRegex.Match(progressRateMsg ?? string.Empty);
            if (!match.Success)
            {
                // Callers must check for null, since ordinary log lines land here.
                return null;
            }
            // InvariantCulture keeps "12.34" as 12.34 whatever the system's decimal separator. The
            // sample line gives Timestamp 12.34, AudioVolume 0.005, FrameCount 2 and AudioQuality
            // "23KB" with its unit kept.
            return new PlayProgressRateInfo()
            {
                Timestamp = double.Parse(match.Groups["ts"].Value, CultureInfo.InvariantCulture),
                AudioVolume = double.Parse(match.Groups["av"].Value, CultureInfo.InvariantCulture),
                FrameCount = int.Parse(match.Groups["fd"].Value, CultureInfo.InvariantCulture),
                AudioQuality = match.Groups["aq"].Value,
                VideoQuality = match.Groups["vq"].Value,
                StreamQuality = match.Groups["sq"].Value
            };
        }
    }
}
