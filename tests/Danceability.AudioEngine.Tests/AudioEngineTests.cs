/*
 * Tests the audio engine through Core's shared decks. Each test writes its own WAV files into a
 * per-instance temp folder and hands one to a deck with SetFile. It then polls LoadProgress and
 * checks the deck's duration, play clock and seeking, a failed load, waveform rendering into a
 * native pixel buffer, and beat-grid repair. Dispose shuts the engine down before deleting the
 * folder and the files the decks were given.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Danceability.AudioEngine;
using IxleLia.CLR;
using Xunit;

namespace Danceability.AudioEngine.Tests
{
  public class AudioEngineTests : IDisposable
  {
    /// <summary>
    /// Sets both the sample rate in the WAV header and the number of frames per second of audio, so
    /// a duration in seconds times Rate gives frames.
    /// </summary>
    const int Rate = 8000;
    readonly string _folder = Path.Combine(Path.GetTempPath(), "AudioEngineTests-" + Guid.NewGuid().ToString("N"));

    public AudioEngineTests()
    {
      Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
      Core.Shutdown();
      Directory.Delete(_folder, true);
    }

    /// <summary>A 16-bit stereo WAV: silence for silentSeconds, then a loud 440 Hz tone for loudSeconds.</summary>
    string WriteWav(double silentSeconds, double loudSeconds)
    {
      string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".wav");
      // For example, 0.5 s of silence and 2.0 s of tone give 4000 silent frames and 20000 frames
      // in all, which is a 2.5 s file.
      int silent = (int)(silentSeconds * Rate), frames = silent + (int)(loudSeconds * Rate);
      using (var writer = new BinaryWriter(File.Create(path)))
      {
        // Each frame is 4 bytes (2 channels of 16 bits), so the RIFF size is 36 header bytes plus
        // the data; 20000 frames give 80036.
        writer.Write("RIFF".ToCharArray()); writer.Write(36 + frames * 4); writer.Write("WAVE".ToCharArray());
        // A 16-byte fmt chunk, format 1 (PCM), 2 channels.
        writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)2);
        // The byte rate is 32000 (8000 frames of 4 bytes), with a block align of 4 and 16 bits per
        // sample.
        writer.Write(Rate); writer.Write(Rate * 4); writer.Write((short)4); writer.Write((short)16);
        writer.Write("data".ToCharArray()); writer.Write(frames * 4);
        for (int i = 0; i < frames; i++)
        {
          // An amplitude of 25000 is near the 16-bit peak, so the tone half is clearly loud next
          // to the exact zeros of the silent half.
          short value = i < silent ? (short)0 : (short)(25000 * Math.Sin(2 * Math.PI * 440 * i / Rate));
          writer.Write(value); writer.Write(value);
        }
      }
      return path;
    }

    static void WaitUntilLoaded(BasicDeck deck)
    {
      // Waits at most about 5 s (500 polls of 10 ms), then returns whether or not loading
      // finished, so an unfinished load fails on the assertions that follow.
      for (int i = 0; i < 500 && deck.LoadProgress < 1; i++)
        Thread.Sleep(10);
    }

    [Fact]
    public void DeckLoadsWavReportsDurationAndPlaysOnItsClock()
    {
      var deck = Core.PreparationDeck;
      deck.SetFile(WriteWav(0.5, 2.0), null, 0, 0);
      WaitUntilLoaded(deck);

      Assert.True(deck.IsReadyToPlay);
      Assert.Equal(2.5, deck.Duration, 6);

      deck.Play = true;
      double start = deck.Time.TotalSeconds;
      Thread.Sleep(150);
      double later = deck.Time.TotalSeconds;
      // The bounds are loose so that thread scheduling around the 150 ms sleep cannot fail the
      // test; they only show the clock moves while playing.
      Assert.InRange(later - start, 0.1, 1.0);

      deck.Play = false;
      double paused = deck.Time.TotalSeconds;
      Thread.Sleep(50);
      // A paused deck's clock must not move at all, so exact equality is checked.
      Assert.Equal(paused, deck.Time.TotalSeconds);

      deck.Seek(2.0);
      Assert.Equal(2.0, deck.Time.TotalSeconds, 6);
      deck.Seek(10.0);
      // Seeking past the end clamps to the duration of 2.5 s.
      Assert.Equal(2.5, deck.Time.TotalSeconds, 6);
    }

    [Fact]
    public void DeckThatCannotReadItsFileFinishesLoadingWithNoDuration()
    {
      string path = Path.Combine(_folder, "song.mp3");
      File.WriteAllBytes(path, new byte[] { 0x49, 0x44, 0x33, 3, 0, 0, 0, 0, 0, 0 });
      var deck = Core.PreparationDeck;
      deck.SetFile(path, null, 0, 0);
      WaitUntilLoaded(deck);

      // A load that fails still reaches a LoadProgress of 1, so WaitUntilLoaded returns at once
      // instead of timing out; the failure shows as a Duration of 0 and IsReadyToPlay being false.
      Assert.Equal(1.0, deck.LoadProgress);
      Assert.Equal(0.0, deck.Duration);
      Assert.False(deck.IsReadyToPlay);
    }

    [Fact]
    public unsafe void RenderWaveFillsLoudColumnsAndLeavesSilenceEmpty()
    {
      var deck = Core.Decks[0];
      deck.SetExternalWaveformRenderer(CuePointAnalysis.GetExternalWaveformRenderer());
      deck.SetFile(WriteWav(1.0, 1.0), null, 0, 0);
      WaitUntilLoaded(deck);

      const int width = 100, height = 40;
      IntPtr buffer = Marshal.AllocHGlobal(width * height * 4);
      try
      {
        // Filling with a non-zero marker means a pixel the renderer never writes counts as filled,
        // so the silent columns pass only if the render cleared them.
        for (int i = 0; i < width * height; i++)
          ((uint*)buffer)[i] = 0xDEADBEEF;
        // 100 pixels for 2.0 s give 50 columns per second, so the first second of silence maps to
        // columns 0–49 and the tone to 50–99. Pitch is bytes per row at 4 bytes per pixel.
        var args = new WaveRenderArgs(WaveformStyle.DetailedWaveform) { TimeStart = 0, TimeEnd = 2.0, Width = width, Height = height, Pitch = width * 4 };
        args.Buffer = buffer;

        Assert.True(deck.RenderWave(args.ShallowCopy()));

        // Reads pixels row by row (y * width + x), which matches Pitch = width * 4.
        Func<int, int> filledInColumn = x => Enumerable.Range(0, height).Count(y => ((uint*)buffer)[y * width + x] != 0);
        for (int x = 0; x < 50; x++)
          Assert.Equal(0, filledInColumn(x));
        // Column 50 is skipped as the boundary column; each tone column must fill at least half of
        // the 40 rows.
        for (int x = 51; x < width; x++)
          Assert.InRange(filledInColumn(x), height / 2, height);
      }
      finally
      {
        Marshal.FreeHGlobal(buffer);
      }
    }

    [Fact]
    public void FixBeatGridPutsAWrongBeatBackOnTheConstantTempo()
    {
      // Sets 32 beats every 0.5 s from 0.3 s, a steady 120 BPM. Beat 10 is then moved 80 ms late
      // (5.3 to 5.38 s), and the 119 BPM estimate is off by one.
      var beats = Enumerable.Range(0, 32).Select(i => 0.3 + 0.5 * i).ToArray();
      beats[10] += 0.08;
      double tempo = 119.0;

      // tempo goes in both as the estimate and by ref, and the ref receives the corrected tempo of
      // 120; every beat, including beat 10, must come back on the 0.5 s grid.
      var fixedGrid = Core.FixBeatGrid(beats, tempo, ref tempo, "song.wav");

      Assert.Equal(120.0, tempo, 6);
      Assert.Equal(32, fixedGrid.Length);
      for (int i = 0; i < 32; i++)
        Assert.Equal(0.3 + 0.5 * i, fixedGrid[i], 6);
    }
  }
}
