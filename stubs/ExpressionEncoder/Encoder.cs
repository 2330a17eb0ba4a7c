// Stand-in for the Microsoft Expression Encoder SDK, which runs on Windows alone and no registry
// serves. It holds only the members that ExpressionAutomation calls and hands the real work to
// ffmpeg and ffprobe (Debian's package ffmpeg): wmv2 and wmav2 stand in for VC-1 and WMA.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Expression.Encoder.Profiles;

namespace Microsoft.Expression.Encoder
{
    /// <summary>
    /// Encodes each media item's sources, joined in order, into one Windows Media file.
    /// </summary>
    public class Job
    {
        public List<MediaItem> MediaItems { get; } = new List<MediaItem>();

        public string OutputDirectory { get; set; }

        public event EventHandler<EncodeProgressEventArgs> EncodeProgress;

        /// <summary>
        /// Runs ffmpeg once per item and returns when every output is written.
        /// </summary>
        public void Encode()
        {
            foreach (MediaItem item in MediaItems)
            {
                Directory.CreateDirectory(OutputDirectory);
                List<MediaFile> files = item.Sources.Select(source => source.File).ToList();
                bool audio = files.All(file => file.HasAudio);
                double total = files.Sum(file => file.Duration);
                Size size = item.OutputFormat.VideoProfile.Size;
                List<string> args = new List<string> { "-y", "-nostdin", "-v", "error", "-progress", "pipe:1" };
                string filter = "";
                string inputs = "";
                for (int i = 0; i < files.Count; i++)
                {
                    args.AddRange(new[] { "-i", files[i].Path });
                    filter += $"[{i}:v:0]scale={size.Width}:{size.Height},setsar=1[v{i}];";
                    inputs += $"[v{i}]" + (audio ? $"[{i}:a:0]" : "");
                }
                filter += inputs + $"concat=n={files.Count}:v=1:a={(audio ? 1 : 0)}[v]" + (audio ? "[a]" : "");
                args.AddRange(new[] { "-filter_complex", filter, "-map", "[v]", "-fps_mode", "vfr", "-c:v", "wmv2", "-b:v", item.OutputFormat.VideoProfile.Bitrate.Kbps + "k" });
                args.AddRange(audio ? new[] { "-map", "[a]", "-c:a", "wmav2" } : new string[0]);
                args.Add(Path.Combine(OutputDirectory, Path.GetFileNameWithoutExtension(item.MainMediaFile.Path) + ".wmv"));
                MediaFile.Run("ffmpeg", args, line =>
                {
                    if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out long microseconds))
                    {
                        Report(Math.Min(100, microseconds / 10000.0 / total));
                    }
                });
                Report(100);
            }
        }

        private void Report(double progress)
        {
            EncodeProgress?.Invoke(this, new EncodeProgressEventArgs(progress));
        }
    }

    /// <summary>
    /// Progress of an encode in percent, 0 to 100.
    /// </summary>
    public class EncodeProgressEventArgs : EventArgs
    {
        internal EncodeProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }

    /// <summary>
    /// A main file with the sources that are joined around it, and the format they are encoded to.
    /// </summary>
    public class MediaItem
    {
        public MediaItem(string path)
        {
            Sources.Add(new Source(path));
            MainMediaFile = Sources[0].File;
        }

        public MediaFile MainMediaFile { get; }

        public List<Source> Sources { get; } = new List<Source>();

        public WindowsMediaOutputFormat OutputFormat { get; set; }

        /// <summary>
        /// The main file's video size and bitrate, or null where ffprobe reports no video bitrate.
        /// </summary>
        public AdvancedVC1VideoProfile SourceVideoProfile
        {
            get
            {
                if (MainMediaFile.VideoBitrate == null)
                {
                    return null;
                }
                return new AdvancedVC1VideoProfile
                {
                    Size = MainMediaFile.VideoStreams[0].VideoSize,
                    Bitrate = new ConstantBitrate((int)(MainMediaFile.VideoBitrate.Value / 1000))
                };
            }
        }

        /// <summary>
        /// A profile where the main file has audio, else null.
        /// </summary>
        public WmaAudioProfile SourceAudioProfile
        {
            get { return MainMediaFile.HasAudio ? new WmaAudioProfile() : null; }
        }
    }

    /// <summary>
    /// One file that is joined into an item's output.
    /// </summary>
    public class Source
    {
        public Source(string path)
        {
            File = new MediaFile(path);
        }

        internal MediaFile File { get; }
    }

    public class WindowsMediaOutputFormat
    {
        public AdvancedVC1VideoProfile VideoProfile { get; set; }

        public WmaAudioProfile AudioProfile { get; set; }
    }

    public class VideoStream
    {
        public Size VideoSize { get; internal set; }
    }

    /// <summary>
    /// A file as ffprobe reads it; a file that ffprobe can't read throws with its message.
    /// </summary>
    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
            string json = Run("ffprobe", new[] { "-v", "error", "-show_entries", "stream=codec_type,width,height,bit_rate:format=duration", "-of", "json", path }, null);
            JsonElement root = JsonDocument.Parse(json).RootElement;
            foreach (JsonElement stream in root.GetProperty("streams").EnumerateArray())
            {
                string type = stream.GetProperty("codec_type").GetString();
                if (type == "audio")
                {
                    HasAudio = true;
                }
                else if (type == "video")
                {
                    VideoStreams.Add(new VideoStream { VideoSize = new Size(stream.GetProperty("width").GetInt32(), stream.GetProperty("height").GetInt32()) });
                    if (VideoStreams.Count == 1 && stream.TryGetProperty("bit_rate", out JsonElement bitrate))
                    {
                        VideoBitrate = long.Parse(bitrate.GetString(), CultureInfo.InvariantCulture);
                    }
                }
            }
            Duration = double.Parse(root.GetProperty("format").GetProperty("duration").GetString(), CultureInfo.InvariantCulture);
        }

        public List<VideoStream> VideoStreams { get; } = new List<VideoStream>();

        internal string Path { get; }

        internal bool HasAudio { get; }

        internal long? VideoBitrate { get; }

        internal double Duration { get; }

        /// <summary>
        /// Runs a program to its end, hands each line it prints to onLine, and throws with what it
        /// wrote to stderr when it fails.
        /// </summary>
        internal static string Run(string program, IEnumerable<string> args, Action<string> onLine)
        {
            ProcessStartInfo info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(info);
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            StringBuilder output = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                onLine?.Invoke(line);
                output.AppendLine(line);
            }
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(error.Result.Trim());
            }
            return output.ToString();
        }
    }
}

namespace Microsoft.Expression.Encoder.Profiles
{
    public class AdvancedVC1VideoProfile
    {
        public Size Size { get; set; }

        public ConstantBitrate Bitrate { get; set; }
    }

    public class ConstantBitrate
    {
        public ConstantBitrate(int kbps)
        {
            Kbps = kbps;
        }

        internal int Kbps { get; }
    }

    /// <summary>
    /// Selects WMA audio; ffmpeg's wmav2 encoder keeps its own defaults.
    /// </summary>
    public class WmaAudioProfile
    {
    }
}
