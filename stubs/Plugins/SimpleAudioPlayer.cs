// Stand-in for Plugin.SimpleAudioPlayer (a device's audio output): reads the WAV stream and reports what it plays.
using System;
using System.IO;
using System.Text;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Volume { get; set; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new ConsoleAudioPlayer();
    }

    internal class ConsoleAudioPlayer : ISimpleAudioPlayer
    {
        private double seconds;
        private string description;
        private string title;

        public double Volume { get; set; } = 0.5;

        /// <summary>
        /// Playback is reported, not heard, so a sound has ended as soon as it was played.
        /// </summary>
        public bool IsPlaying => false;

        /// <summary>
        /// Reads the RIFF chunks: the title from a LIST INFO chunk's INAM entry, and the duration from the fmt
        /// chunk's byte rate and the size of the data chunk.
        /// </summary>
        public bool Load(Stream audioStream)
        {
            title = "untitled";
            using (var reader = new BinaryReader(audioStream))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    return false;
                }
                reader.ReadBytes(8);
                int byteRate = 0;
                while (audioStream.Position + 8 <= audioStream.Length)
                {
                    var chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    var size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                        reader.ReadBytes(size - 12);
                    }
                    else if (chunk == "LIST" && Encoding.ASCII.GetString(reader.ReadBytes(4)) == "INFO")
                    {
                        for (var read = 4; read + 8 <= size;)
                        {
                            var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                            var length = reader.ReadInt32();
                            var text = Encoding.ASCII.GetString(reader.ReadBytes(length + (length & 1)));
                            title = id == "INAM" ? text.TrimEnd('\0') : title;
                            read += 8 + length + (length & 1);
                        }
                    }
                    else if (chunk == "data")
                    {
                        seconds = byteRate > 0 ? (double)size / byteRate : 0;
                        description = $"{title} ({seconds:0.00} s)";
                        return true;
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }
            }
            return false;
        }

        public void Play()
        {
            Console.WriteLine($"[sound] {description} at volume {Volume:0.0}");
        }

        public void Stop()
        {
        }
    }
}
