using System;
using System.Text;
using MyTools.DoNetFFMPEG.MsgEntitys;

// Reads ffplay's output from standard input and prints the fields of each status line.
// ffplay ends its status lines with \r, its log lines with \n.
StringBuilder line = new StringBuilder();
int c;
do
{
    c = Console.In.Read();
    if (c >= 0 && c != '\r' && c != '\n')
    {
        line.Append((char)c);
        continue;
    }
    PlayProgressRateInfo info = PlayProgressRateInfo.CreatePlayProgressRate(line.ToString());
    line.Clear();
    if (info != null)
    {
        Console.WriteLine("Timestamp={0} AudioVolume={1} FrameCount={2} AudioQuality={3} VideoQuality={4} StreamQuality={5}",
            info.Timestamp, info.AudioVolume, info.FrameCount, info.AudioQuality, info.VideoQuality, info.StreamQuality);
    }
} while (c >= 0);
