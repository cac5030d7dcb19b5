// Stand-in for the outside library FMOD (no registry serves it): the audio track that the timeline
// controls draw and seek, written from their calls. The WAV file is read through the NuGet package
// NAudio.Core, which does the decoding. There is no audio output device here, so this stand-in plays
// nothing and nothing raises Stopped.
using System;
using System.Collections.Generic;
using NAudio.Wave;

namespace FMOD
{
    public class AudioTrack
    {
        private readonly string _fileName;
        private readonly int _sampleRate;
        private TimeSpan _position;

        public AudioTrack(string fileName)
        {
            _fileName = fileName;
            using (var reader = new WaveFileReader(fileName))
            {
                _sampleRate = reader.WaveFormat.SampleRate;
                ChannelCount = reader.WaveFormat.Channels;
                Length = reader.TotalTime;
            }
        }

        public TimeSpan Length { get; private set; }

        public int ChannelCount { get; private set; }

        public TimeSpan Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    if (PositionChanged != null)
                        PositionChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler PositionChanged;

        public event EventHandler Stopped;

        /// <summary>
        /// The number of samples (per channel) that the time covers.
        /// </summary>
        public double ToSamples(TimeSpan time)
        {
            return time.TotalSeconds * _sampleRate;
        }

        public TimeSpan ToTime(double samples)
        {
            return TimeSpan.FromSeconds(samples / _sampleRate);
        }

        /// <summary>
        /// The samples of that stretch, one array per channel.
        /// </summary>
        public Snippet GetUnprocessedSnippet(TimeSpan start, TimeSpan length)
        {
            using (var reader = new WaveFileReader(_fileName))
            {
                reader.CurrentTime = start;
                var interleaved = new float[(int)ToSamples(length) * ChannelCount];
                var provider = reader.ToSampleProvider();
                int count = 0, read;
                while (count < interleaved.Length && (read = provider.Read(interleaved, count, interleaved.Length - count)) > 0)
                    count += read;

                var channels = new List<float[]>();
                for (int channel = 0; channel < ChannelCount; channel++)
                {
                    var samples = new float[count / ChannelCount];
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] = interleaved[i * ChannelCount + channel];
                    channels.Add(samples);
                }
                return new Snippet(channels);
            }
        }
    }

    public class Snippet
    {
        private readonly List<float[]> _samples;

        internal Snippet(List<float[]> samples)
        {
            _samples = samples;
            Channels = new List<SnippetChannel>();
            foreach (var channel in samples)
                Channels.Add(new SnippetChannel());
        }

        public IList<SnippetChannel> Channels { get; private set; }

        /// <summary>
        /// Fills each channel's Data with that many points, each the signed peak (the sample of
        /// largest magnitude) of an equal slice of the channel.
        /// </summary>
        public void Process(int points)
        {
            for (int channel = 0; channel < _samples.Count; channel++)
            {
                float[] samples = _samples[channel];
                if (samples.Length == 0)
                    continue;
                var data = new float[points];
                for (int point = 0; point < points; point++)
                {
                    int from = (int)((long)point * samples.Length / points);
                    int to = Math.Max(from + 1, (int)((long)(point + 1) * samples.Length / points));
                    float peak = 0;
                    for (int i = from; i < to && i < samples.Length; i++)
                        if (Math.Abs(samples[i]) > Math.Abs(peak))
                            peak = samples[i];
                    data[point] = peak;
                }
                Channels[channel].Data = data;
            }
        }
    }

    public class SnippetChannel
    {
        /// <summary>
        /// Null until Snippet.Process has run (and for a channel with no samples).
        /// </summary>
        public float[] Data { get; internal set; }
    }
}
