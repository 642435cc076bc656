// Stand-in for the audio engine's decoder: reads a RIFF/WAVE file (PCM 8/16/24/32-bit or IEEE float)
// into one channel of samples, the channels averaged.
using System;
using System.IO;
using System.Text;

namespace Danceability.AudioEngine
{
  internal sealed class WaveFile
  {
    public readonly float[] Samples;
    public readonly int SampleRate;

    WaveFile(float[] samples, int sampleRate)
    {
      Samples = samples;
      SampleRate = sampleRate;
    }

    public double Duration
    {
      get { return (double)Samples.Length / SampleRate; }
    }

    /// <summary>Mean of the squared samples from start to end (seconds); 0 for an empty span.</summary>
    public double MeanSquare(double start, double end)
    {
      long first = Math.Max(0, (long)(start * SampleRate));
      long last = Math.Min(Samples.Length, (long)(end * SampleRate));
      double sum = 0;
      for (long i = first; i < last; i++)
        sum += Samples[i] * Samples[i];
      return last > first ? sum / (last - first) : 0;
    }

    /// <summary>
    /// Reads the file; progress, if given, receives the duration from the header and the fraction read.
    /// Throws InvalidDataException for anything but a WAVE file it can decode.
    /// </summary>
    public static WaveFile Read(string path, Action<double, double> progress)
    {
      using (var reader = new BinaryReader(File.OpenRead(path)))
      {
        bool isRiff = ReadId(reader) == "RIFF";
        reader.ReadInt32();
        if (!isRiff || ReadId(reader) != "WAVE")
          throw new InvalidDataException("Not a WAVE file: " + path);
        int format = 0, channels = 0, rate = 0, bits = 0;
        while (true)
        {
          string id = ReadId(reader);
          long size = reader.ReadUInt32();
          long next = reader.BaseStream.Position + size + (size & 1);
          if (id == "fmt ")
          {
            format = reader.ReadUInt16();
            channels = reader.ReadUInt16();
            rate = reader.ReadInt32();
            reader.ReadBytes(6);
            bits = reader.ReadUInt16();
            // WAVE_FORMAT_EXTENSIBLE names the real format in the first two bytes of its sub-format GUID.
            if (format == 0xFFFE && size >= 40)
            {
              reader.ReadBytes(8);
              format = reader.ReadUInt16();
            }
          }
          else if (id == "data")
          {
            int bytesPerSample = bits / 8;
            bool isFloat = format == 3 && (bits == 32 || bits == 64);
            bool isPcm = format == 1 && bits >= 8 && bits <= 32 && bits % 8 == 0;
            if (channels <= 0 || rate <= 0 || !(isFloat || isPcm))
              throw new InvalidDataException("Unsupported WAVE format " + format + " / " + bits + " bits: " + path);
            // Writers that stream leave the size unset; the data then runs to the end of the file.
            size = Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
            int frameSize = bytesPerSample * channels;
            var samples = new float[size / frameSize];
            double duration = (double)samples.Length / rate;
            const int framesPerBlock = 65536;
            for (int frame = 0; frame < samples.Length; )
            {
              int count = Math.Min(framesPerBlock, samples.Length - frame);
              byte[] block = reader.ReadBytes(count * frameSize);
              for (int f = 0; f < count; f++, frame++)
              {
                double sum = 0;
                for (int c = 0; c < channels; c++)
                  sum += DecodeSample(block, (f * channels + c) * bytesPerSample, bits, isFloat);
                samples[frame] = (float)(sum / channels);
              }
              if (progress != null)
                progress(duration, (double)frame / samples.Length);
            }
            return new WaveFile(samples, rate);
          }
          reader.BaseStream.Position = next;
        }
      }
    }

    static string ReadId(BinaryReader reader)
    {
      byte[] id = reader.ReadBytes(4);
      if (id.Length < 4)
        throw new InvalidDataException("The WAVE file ends before its data chunk.");
      return Encoding.ASCII.GetString(id);
    }

    static double DecodeSample(byte[] data, int offset, int bits, bool isFloat)
    {
      if (isFloat)
        return bits == 32 ? BitConverter.ToSingle(data, offset) : BitConverter.ToDouble(data, offset);
      switch (bits)
      {
        case 8:
          return (data[offset] - 128) / 128.0;
        case 16:
          return BitConverter.ToInt16(data, offset) / 32768.0;
        case 24:
          return (data[offset] | data[offset + 1] << 8 | (sbyte)data[offset + 2] << 16) / 8388608.0;
        default:
          return BitConverter.ToInt32(data, offset) / 2147483648.0;
      }
    }
  }
}
