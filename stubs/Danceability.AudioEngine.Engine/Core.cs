// Stand-in for the audio engine's entry point: its decks and settings, beat grid repair, and cue-point
// detection from a WAV file's samples and the song's beats.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Danceability.AudioEngine
{
  public static class Core
  {
    /// <summary>The cue-point algorithm versions DetectLikelyCuePoints implements.</summary>
    internal static readonly int[] CuePointAlgorithmVersions = { 3 };

    static readonly List<PlayDeck> PlayDecks = new List<PlayDeck> { new PlayDeck(0), new PlayDeck(1) };
    static readonly PreparationDeck Preparation = new PreparationDeck();

    public static PreparationDeck PreparationDeck
    {
      get { return Preparation; }
    }

    public static IList<PlayDeck> Decks
    {
      get { return PlayDecks.AsReadOnly(); }
    }

    /// <summary>There is no sound device here, so the list is empty and a null device means the default.</summary>
    public static IList<string> OutputDevices
    {
      get { return new string[0]; }
    }

    public static string CurrentOutputDevice { get; set; }

    public static string WaveformDataCachePath { get; set; }

    /// <summary>MP3 reader options; decks here read WAV files only.</summary>
    internal static bool Mp3DecodeVbrTagFrame, Mp3KeepPadding;

    public static void SetAudioFileReaderSettings(bool mp3DecodeVbrTagFrame, bool mp3KeepPadding)
    {
      Mp3DecodeVbrTagFrame = mp3DecodeVbrTagFrame;
      Mp3KeepPadding = mp3KeepPadding;
    }

    /// <summary>Moves a play deck to another number, or with swap exchanges the two decks.</summary>
    public static void MoveDeck(int deckNumber, int newDeckNumber, bool swap)
    {
      var deck = PlayDecks[deckNumber];
      if (swap)
      {
        PlayDecks[deckNumber] = PlayDecks[newDeckNumber];
        PlayDecks[newDeckNumber] = deck;
      }
      else
      {
        PlayDecks.RemoveAt(deckNumber);
        PlayDecks.Insert(newDeckNumber, deck);
      }
      for (int i = 0; i < PlayDecks.Count; i++)
        PlayDecks[i].DeckNumber = i;
    }

    /// <summary>Stops and unloads every deck.</summary>
    public static void Shutdown()
    {
      foreach (BasicDeck deck in PlayDecks.Concat(new BasicDeck[] { Preparation }))
        deck.SetFile(string.Empty, null, 0, 0);
    }

    /// <summary>
    /// The waveform analyser for an analysis graph. It passes the audio on unchanged: decks here draw from
    /// the samples themselves, so there is no waveform cache to fill.
    /// </summary>
    public static object CreateWaveformAnalyzerFilter()
    {
      return new WaveformAnalyzerFilter();
    }

    sealed class WaveformAnalyzerFilter : DirectShowLib.Managed.ManagedFilter
    {
      public WaveformAnalyzerFilter() : base("Waveform Analyzer", true, true)
      {
      }
    }

    /// <summary>
    /// Fits the beats to one constant tempo. Each beat is numbered by the beat intervals since the previous
    /// one (in steps of the median interval); a least-squares line through the numbered beats is fitted, beats
    /// further than a tenth of a beat from it are left out and the line fitted again. Returns the grid from
    /// the first to the last beat number and sets fixedTempo to its tempo; the given tempo is not needed.
    /// </summary>
    public static double[] FixBeatGrid(double[] beats, double tempo, ref double fixedTempo, string fileName)
    {
      if (beats == null || beats.Length < 3)
        return beats;
      var intervals = beats.Zip(beats.Skip(1), (a, b) => b - a).Where(d => d > 0).OrderBy(d => d).ToArray();
      if (intervals.Length == 0)
        return beats;
      double median = intervals[intervals.Length / 2];
      var numbers = new int[beats.Length];
      for (int i = 1; i < beats.Length; i++)
        numbers[i] = numbers[i - 1] + (int)Math.Round((beats[i] - beats[i - 1]) / median);

      double offset = 0, period = 0;
      Func<IEnumerable<int>, bool> fit = used =>
      {
        var list = used.ToList();
        if (list.Select(i => numbers[i]).Distinct().Count() < 2)
          return false;
        double meanNumber = list.Average(i => numbers[i]);
        double meanTime = list.Average(i => beats[i]);
        period = list.Sum(i => (numbers[i] - meanNumber) * (beats[i] - meanTime)) / list.Sum(i => (numbers[i] - meanNumber) * (numbers[i] - meanNumber));
        offset = meanTime - period * meanNumber;
        return true;
      };
      if (!fit(Enumerable.Range(0, beats.Length)))
        return beats;
      double firstOffset = offset, firstPeriod = period;
      if (!fit(Enumerable.Range(0, beats.Length).Where(i => Math.Abs(beats[i] - (firstOffset + firstPeriod * numbers[i])) < 0.1 * firstPeriod)))
        return beats;
      if (period <= 0)
        return beats;
      fixedTempo = 60.0 / period;
      return Enumerable.Range(0, numbers[numbers.Length - 1] + 1).Select(n => offset + period * n).ToArray();
    }

    /// <summary>Adds beats at the tempo's spacing before the first beat, back to the start of the song.</summary>
    public static IEnumerable<double> ExtendBeatGridToBeginning(IList<double> beats, double tempo)
    {
      if (beats == null || beats.Count == 0 || tempo <= 0)
        return beats;
      double period = 60.0 / tempo;
      int count = Math.Max(0, (int)Math.Floor(beats[0] / period));
      return Enumerable.Range(0, count).Select(i => beats[0] - (count - i) * period).Concat(beats);
    }

    /// <summary>
    /// Scores each beat by how much louder it is than the beat before (mean square of the samples up to the
    /// next beat, relative to the loudest beat); that is PreAnalysisScores. StartBeat is the beat nearest the
    /// downbeat. For the predicted cue points the scores are boosted by boostFactor times the boosted scores,
    /// the secondary ones, and (with addEvenBeatsToBoostedScores) 1 on every second beat from StartBeat; a
    /// beat (a downbeat, every fourth from StartBeat, with useDownbeats) is predicted where its boosted score is
    /// the highest within 8 beats either side.
    /// </summary>
    public static CuePointDetectionData DetectLikelyCuePoints(int version, string fileName, IList<double> beats, double tempo, double downbeat,
      IList<double> boostedScores, double boostFactor, bool useDownbeats, bool addEvenBeatsToBoostedScores, IList<double> secondaryBoostedScores)
    {
      if (!CuePointAlgorithmVersions.Contains(version))
        throw new ArgumentOutOfRangeException("version", version, "Unknown cue-point algorithm version.");
      var audio = WaveFile.Read(fileName, null);
      int count = beats.Count;
      var energy = new double[count];
      for (int i = 0; i < count; i++)
      {
        double end = i + 1 < count ? beats[i + 1] : beats[i] + (tempo > 0 ? 60.0 / tempo : 0);
        energy[i] = audio.MeanSquare(beats[i], end);
      }
      double loudest = count > 0 ? energy.Max() : 0;
      var scores = new double[count];
      for (int i = 0; i < count && loudest > 0; i++)
        scores[i] = Math.Max(0, energy[i] - (i > 0 ? energy[i - 1] : 0)) / loudest;

      int startBeat = 0;
      for (int i = 1; i < count; i++)
        if (Math.Abs(beats[i] - downbeat) < Math.Abs(beats[startBeat] - downbeat))
          startBeat = i;

      var boosted = new double[count];
      for (int i = 0; i < count; i++)
      {
        double boost = (boostedScores != null && i < boostedScores.Count ? boostedScores[i] : 0)
          + (secondaryBoostedScores != null && i < secondaryBoostedScores.Count ? secondaryBoostedScores[i] : 0)
          + (addEvenBeatsToBoostedScores && (i - startBeat) % 2 == 0 ? 1 : 0);
        boosted[i] = scores[i] * (1 + boostFactor * boost);
      }
      var predicted = new List<Tuple<double, int>>();
      for (int i = 0; i < count; i++)
      {
        if (boosted[i] <= 0 || useDownbeats && (i - startBeat) % 4 != 0)
          continue;
        bool isPeak = true;
        for (int j = Math.Max(0, i - 8); j <= Math.Min(count - 1, i + 8) && isPeak; j++)
          isPeak = boosted[j] < boosted[i] || j >= i && boosted[j] == boosted[i];
        if (isPeak)
          predicted.Add(Tuple.Create(beats[i], i));
      }
      return new CuePointDetectionData(new NativeCuePointDetectionData(scores))
      {
        PreAnalysisScores = scores,
        StartBeat = startBeat,
        PredictedCuePoints = predicted,
        ReferenceCuePoints = new List<Tuple<double, int>>()
      };
    }
  }
}
