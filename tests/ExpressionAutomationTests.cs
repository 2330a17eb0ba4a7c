/*
 * Builds short clips from ffmpeg's lavfi test sources in a temporary folder, passes them to
 * MediaItemCombiner either directly or through the Combine-Media cmdlet under PowerShell, and
 * checks the written .wmv with ffprobe. Each test expects the output to last as long as the joined
 * clips, within a quarter second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ExpressionAutomation;
using Xunit;

namespace Tests
{
    public class ExpressionAutomationTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own fresh folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void CombineMediaInPowerShellWrapsTheMovieInIntroAndOutro()
        {
            // The clips differ in size and frame rate, so the join must scale and retime them; 2 +
            // 1 + 1.5 seconds gives the 4.5 expected below.
            string movie = Clip("movie.mp4", "testsrc=size=320x240:rate=25:duration=2", true);
            string intro = Clip("intro.mp4", "testsrc=size=160x120:rate=30:duration=1", true);
            string outro = Clip("outro.mp4", "testsrc=size=640x480:rate=25:duration=1.5", true);
            string dest = Path.Combine(_folder, "dest");
            string command = $"Import-Module '{typeof(MediaItemCombiner).Assembly.Location}'; Combine-Media '{movie}' '{dest}' -IntroPath '{intro}' -OutroPath '{outro}'";

            // Runs PowerShell as a dotnet tool; whatever the cmdlet prints ends up in output.
            string output = Run("dotnet", "pwsh", "-NoProfile", "-NonInteractive", "-Command", command);

            Assert.Contains("Progress: 100", output);
            Assert.Contains("Processing completed.", output);
            Assert.Equal(4.5, Duration(Path.Combine(dest, "movie.wmv")), 0.25);
        }

        [Fact]
        public void CombineWithoutIntroAndOutroKeepsTheMovieAndReportsProgressToTheEnd()
        {
            string movie = Clip("movie.mp4", "testsrc=size=320x240:rate=25:duration=2", true);
            List<double> progress = new List<double>();
            MediaItemCombiner combiner = new MediaItemCombiner();
            combiner.OnCombinerProgress += (sender, e) => progress.Add(e.Progress);

            // An empty intro and a null outro must both count as absent, so the output keeps the
            // movie's 2 seconds.
            combiner.Combine(movie, "", null, _folder);

            Assert.Equal(2, Duration(Path.Combine(_folder, "movie.wmv")), 0.25);
            Assert.Equal(100, progress[progress.Count - 1]);
        }

        [Fact]
        public void CombineFallsBackToTheFirstVideoStreamWhenTheSourceProfileIsUnknown()
        {
            // Matroska reports no stream bitrate and the clip has no audio, so both fallbacks run.
            string movie = Clip("movie.mkv", "testsrc=size=200x100:rate=25:duration=1", false);
            string intro = Clip("intro.mp4", "testsrc=size=320x240:rate=25:duration=1", true);

            new MediaItemCombiner().Combine(movie, intro, null, _folder);

            string output = Path.Combine(_folder, "movie.wmv");
            // The output keeps the movie's 200x100 size, not the intro's 320x240.
            Assert.Equal("200x100", Run("ffprobe", "-v", "error", "-show_entries", "stream=width,height", "-of", "csv=p=0:s=x", output).Trim());
            Assert.Equal(2, Duration(output), 0.25);
        }

        private string Clip(string name, string video, bool audio)
        {
            string path = Path.Combine(_folder, name);
            List<string> args = new List<string> { "-v", "error", "-f", "lavfi", "-i", video };
            if (audio)
            {
                // The tone lasts 5 seconds; -shortest cuts it to the video's length.
                args.AddRange(new[] { "-f", "lavfi", "-i", "sine=duration=5", "-shortest" });
            }
            args.Add(path);
            Run("ffmpeg", args.ToArray());
            return path;
        }

        private static double Duration(string path)
        {
            return double.Parse(Run("ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path), CultureInfo.InvariantCulture);
        }

        private static string Run(string program, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, args) { RedirectStandardOutput = true, RedirectStandardError = true };
            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            // A failure shows both streams, so the tool's error appears in the test message.
            Assert.True(process.ExitCode == 0, output + error);
            return output;
        }
    }
}
