/*
 * Turns an audio track into drawable per-channel snippets for a waveform strip. GetSnippets cuts
 * the track into one-second pieces and processes them in parallel. It then lays each channel's
 * pieces end to end and yields them one at a time. Because it is an iterator, this work starts
 * only when enumeration begins. Progress goes through the optional callback at each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using FMOD;

namespace LaunchPad.Core.Controls.Tracks
{
    public class VirtualSampleProvider
    {
        static readonly TimeSpan SnippetLength = TimeSpan.FromSeconds(1.0);
        static readonly SolidColorBrush[] ChannelBrushes = new SolidColorBrush[] { Brushes.Red, Brushes.Blue };

        public VirtualSampleProvider(AudioTrack track)
        {
            AudioTrack = track;
        }

        public AudioTrack AudioTrack { get; private set; }

        public IEnumerable<VirtualSnippet> GetSnippets(double widthPerSecond, WorkProgressCallback progressCallback)
        {
            var length = AudioTrack.Length;
            // Rounds to the nearest whole count, so a 2.6 s track gives 3 snippets and a 2.4 s
            // track gives 2.
            var numSnippets = Convert.ToInt32(length.TotalMilliseconds / SnippetLength.TotalMilliseconds);
            var snippets = new List<Snippet>();
            if (progressCallback != null) progressCallback.TotalWork = numSnippets * 10;
            var startTime = TimeSpan.Zero;
            for (int t = 0; t < numSnippets; t++)
            {
                var snippet = AudioTrack.GetUnprocessedSnippet(startTime, SnippetLength);
                snippets.Add(snippet);
                startTime += SnippetLength;
                if (progressCallback != null) progressCallback.WorkComplete(WorkStep.Initialize);
            }

            // Processing runs on several threads at once, so the progress callback may be called
            // concurrently.
            snippets.AsParallel().ForAll(s =>
            {
                s.Process(1000);
                if (progressCallback != null) progressCallback.WorkComplete(WorkStep.Process);
            });

            // Pixel width of one snippet; with one-second snippets it equals widthPerSecond, e.g.
            // 50 px per second gives 50.
            var snippetWidth = widthPerSecond * SnippetLength.TotalMilliseconds / 1000.0;

            // vertical channel track:
            var lastSnippets = new List<VirtualSnippet>(Enumerable.Repeat((VirtualSnippet)null, AudioTrack.ChannelCount));
            foreach (var snippet in snippets)
            {
                for (int channelNo = 0; channelNo < snippet.Channels.Count; channelNo++)
                {
                    var xpos = 0.0;
                    // Each channel continues from the right edge of its own last yielded snippet,
                    // so a snippet with null data yields nothing and leaves no gap.
                    var last = lastSnippets[channelNo];
                    if (last != null) xpos = last.Bounds.Right;
                    var data = snippet.Channels[channelNo].Data;
                    if (data != null)
                    {
                        // create a snippet; channels past the second take the brushes again in turn:
                        var virtualSnippet = new VirtualSnippet(xpos, snippetWidth, data, ChannelBrushes[channelNo % ChannelBrushes.Length]);
                        lastSnippets[channelNo] = virtualSnippet;
                        yield return virtualSnippet;
                    }
                }
                if (progressCallback != null) progressCallback.WorkUnitComplete();
            }
        }
    }
}
