/*
 * Checks that CreatePlayProgressRate reads the player's status line with an A-V or M-A figure into
 * its fields, and gives null for any other log line.
 */
using MyTools.DoNetFFMPEG.MsgEntitys;
using Xunit;

namespace Tests
{
    public class PlayProgressRateInfoTests
    {
        [Fact]
        public void ReadsAudioVideoStatusLine()
        {
            PlayProgressRateInfo info = PlayProgressRateInfo.CreatePlayProgressRate("  12.34 A-V: -0.005 fd=   2 aq=   23KB vq=  345KB sq=    0B f=0/0   ");

            // The A-V figure lands in AudioVolume and fd in FrameCount, while the aq, vq and sq
            // sizes are kept as text with their units; trailing spaces in the line are accepted.
            Assert.Equal(12.34, info.Timestamp);
            Assert.Equal(-0.005, info.AudioVolume);
            Assert.Equal(2, info.FrameCount);
            Assert.Equal("23KB", info.AudioQuality);
            Assert.Equal("345KB", info.VideoQuality);
            Assert.Equal("0B", info.StreamQuality);
            Assert.Null(info.FileName);
        }

        [Fact]
        public void ReadsAudioOnlyStatusLine()
        {
            PlayProgressRateInfo info = PlayProgressRateInfo.CreatePlayProgressRate("   3.50 M-A:  0.012 fd=   0 aq=   10KB vq=    0KB sq=    0B f=0/0");

            Assert.Equal(3.5, info.Timestamp);
            Assert.Equal(0.012, info.AudioVolume);
        }

        [Fact]
        public void OtherLogLineGivesNull()
        {
            Assert.Null(PlayProgressRateInfo.CreatePlayProgressRate("  Stream #0:0: Audio: aac (LC), 44100 Hz, stereo, fltp"));
        }
    }
}
