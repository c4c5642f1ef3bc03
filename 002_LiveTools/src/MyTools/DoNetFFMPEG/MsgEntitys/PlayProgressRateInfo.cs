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
        /// 根据ffmpeg的播放进度日志创建实体
        /// </summary>
        /// <param name="progressRateMsg"></param>
        /// <returns></returns>
        public static PlayProgressRateInfo CreatePlayProgressRate(string progressRateMsg)
        {
            return null;
        }
    }
}
