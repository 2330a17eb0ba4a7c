using System;
using System.IO;
using System.Management.Automation;
using Microsoft.Expression.Encoder;
using Job = Microsoft.Expression.Encoder.Job;
using System.Text;

using System.Drawing;

namespace ExpressionAutomation
{
    /// <summary>
    /// Provides a convenient wrapper around the Expression SDK to combine a user
    /// provided movie with an introduction and outro movie clip, respectively.
    /// </summary>
    public class MediaItemCombiner
    {
        /// <summary>
        /// This even is fired to notify subscribers about the progress of the combining.
        /// </summary>
        public event EventHandler<EncodeProgressEventArgs> OnCombinerProgress;

        /// <summary>
        /// Combines the given movie in such a way that the introduction is played first, followed by the
        /// actual movie and at last the outro will be played. The result is written to the output directory.
        /// </summary>
        /// <param name="moviePath">Full path to the movie that needs an introduction and outro</param>
        /// <param name="pathToIntro">Full path to todays introduction movie</param>
        /// <param name="pathToOutro">Full path to todays outro movie</param>
        /// <param name="outputDirectory">Directory where the result will be written to</param>
        public void Combine(string moviePath, string pathToIntro, string pathToOutro, string outputDirectory)
        {
            // create a Job object with default settings
            Job job = new Job();
            
            // add the source file
            MediaItem item = new MediaItem(moviePath);            
            // The output format is set before the profiles below, because they are assigned onto
            // this object.
            item.OutputFormat = new WindowsMediaOutputFormat();

            // try to set the correct video and audio profiles because we don't want any
            // resolution changes occur.
            if (item.SourceVideoProfile != null)
            {
                // Reusing the source profile keeps the main movie's picture size; intro and outro
                // sources are encoded with this same profile.
                item.OutputFormat.VideoProfile = item.SourceVideoProfile;
            }
            else
            {
                // Fallback when the source profile is unavailable: the size comes from the first
                // video stream, so a file with no video stream fails here. The bitrate is a fixed
                // constant of 1000.
                item.OutputFormat.VideoProfile = new Microsoft.Expression.Encoder.Profiles.AdvancedVC1VideoProfile
                {
                    Size = item.MainMediaFile.VideoStreams[0].VideoSize,
                    Bitrate = new Microsoft.Expression.Encoder.Profiles.ConstantBitrate(1000)
                };
            }

            // The audio settings follow the same rule: keep the source's when known, otherwise use
            // a default WMA profile.
            if (item.SourceAudioProfile != null)
            {
                item.OutputFormat.AudioProfile = item.SourceAudioProfile;
            }
            else
            {
                // No settings are given here, so the profile's own defaults apply.
                item.OutputFormat.AudioProfile = new Microsoft.Expression.Encoder.Profiles.WmaAudioProfile();
            }

            // add the item to the job
            job.MediaItems.Add(item);
            
            // possibly fix intro movie and add it
            if (!String.IsNullOrEmpty(pathToIntro))
                item.Sources.Insert(0, new Source(pathToIntro));

            // possibly fix outro movie and add it
            if (!String.IsNullOrEmpty(pathToOutro))
                item.Sources.Add(new Source(pathToOutro));

            // subscribe to the progress event
            job.EncodeProgress += EncodeProgress;

            // finally set the output dir and let it run
            job.OutputDirectory = outputDirectory;
            // Encoding runs synchronously, so progress events fire on this call's thread and the
            // method returns only after the output is written.
            job.Encode();            
        }

        /// <summary>
        /// This function is called by the Expression SDK and reports the progress. This function 
        /// bubble the progress message up to any subscriber.
        /// </summary>
        private void EncodeProgress(object sender, EncodeProgressEventArgs e)
        {
            // Copying the handler to a local before the check would guard against a subscriber
            // detaching between the check and the call.
            if(OnCombinerProgress != null)
                OnCombinerProgress(this, e);
        }
    }

    /// <summary>
    /// This is a custom cmdlet that integrates the combining functionality into Windows PowerShell.
    /// </summary>
    [Cmdlet("Combine", "Media")]
    public class CombineMediaCmdlet : PSCmdlet
    {
        /// <summary>
        /// Full path to the movie on the file system
        /// </summary>
        [Parameter(Position = 1, Mandatory = true)]
        public string MoviePath { get; set; }

        /// <summary>
        /// Optional full path to the intro movie on the file system
        /// </summary>
        [Parameter]
        public string IntroPath { get; set; }

        /// <summary>
        /// Optional full path to the outro movie on the file system
        /// </summary>
        [Parameter]
        public string OutroPath { get; set; }

        /// <summary>
        /// Output path for the encoded result
        /// </summary>
        [Parameter(Position = 2, Mandatory = true)]
        public string DestinationPath { get; set; }

        protected override void BeginProcessing()
        {
            Console.WriteLine("Beginning Processing");
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // A new combiner is created for each record, so handlers never pile up across pipeline
            // input.
            MediaItemCombiner combiner = new MediaItemCombiner();
            combiner.OnCombinerProgress += combiner_OnCombinerProgress;
            // Intro and outro are optional; a null or empty path skips that clip, so PowerShell's
            // null for an omitted parameter simply leaves the movie unwrapped.
            combiner.Combine(MoviePath, IntroPath, OutroPath, DestinationPath);
        }

        void combiner_OnCombinerProgress(object sender, EncodeProgressEventArgs e)
        {
            // Output goes straight to the console rather than the pipeline, so it cannot be
            // captured or redirected as cmdlet output.
            Console.WriteLine("Progress: " + e.Progress);
        }

        protected override void EndProcessing()
        {
            Console.WriteLine("Processing completed.");
            base.EndProcessing();
        }
    }

    
}
