/*
 * Checks the analysis classes against known answers. CorrelatedData and Pca supply a reference
 * principal component analysis built from the data's own mean and sample covariance; incremental
 * variants fed the same rows in batches must reproduce its eigenvalues, directions and scores.
 * FastICA must separate two mixed synthetic sources, and the spike train alignment must pair
 * spikes across a shifted train while reporting indices into the sorted trains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.MathTools.Analysis;
using Branelor.MathTools.Analysis.ICA;
using Branelor.MathTools.Analysis.PCA;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Branelor.Tests
{
  public class MathToolsAnalysisTests
  {
    // Observations of 3 correlated variables.
    static Matrix<double> CorrelatedData(int rows, int seed)
    {
      // A fixed seed makes the data and so every tolerance check repeatable.
      var rnd = new Random(seed);
      var m = Matrix<double>.Build.Dense(rows, 3);
      for (int i = 0; i < rows; i++)
      {
        double a = rnd.NextDouble() * 10, b = rnd.NextDouble(), c = rnd.NextDouble() * 0.1;
        // Columns 0 and 1 both follow a, spread over 0..10, so they are strongly correlated;
        // column 2 varies little, giving eigenvalues of clearly different size.
        m[i, 0] = 5 + a + b;
        m[i, 1] = -2 + 2 * a - b;
        m[i, 2] = 1 + c + 0.5 * b;
      }
      return m;
    }

    // The analysis of the data's own mean and sample covariance, computed.
    static PrincipalComponentAnalysis Pca(Matrix<double> data)
    {
      var mean = data.ColumnSums() / data.RowCount;
      var c = data.Clone();
      for (int j = 0; j < c.ColumnCount; j++) c.SetColumn(j, c.Column(j) - mean[j]);
      // The sample covariance divides CᵀC of the centred data by n - 1, matching the variance
      // check on the scores below.
      var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(mean, c.TransposeThisAndMultiply(c) / (data.RowCount - 1));
      pca.Compute();
      return pca;
    }

    static void SameDirection(Vector<double> expected, Vector<double> actual, double tol)
    {
      // Eigenvectors are defined only up to sign, so actual is flipped to point the same way as
      // expected before comparing.
      var sign = Math.Sign(expected.DotProduct(actual));
      Assert.True((expected - sign * actual).AbsoluteMaximum() < tol, $"{expected} vs {actual}");
    }

    [Fact]
    public void PcaFromCovariance_SortsComponentsAndRevertsTransform()
    {
      var data = CorrelatedData(300, 1);
      var pca = Pca(data);

      // Components must come out sorted by eigenvalue, largest first.
      Assert.True(pca.Eigenvalues[0] >= pca.Eigenvalues[1] && pca.Eigenvalues[1] >= pca.Eigenvalues[2]);
      Assert.Equal(1.0, pca.ComponentProportions.Sum(), 9);
      Assert.Equal(1.0, pca.ComponentCollection[2].CumulativeProportion, 9);

      var scores = pca.Transform(data, enCenteringMethod.PCAMean);
      Assert.Equal(data.RowCount, scores.RowCount);
      // the scores of the first component carry its eigenvalue as variance
      var first = scores.Column(0);
      // The first score column is already centred, so its sum of squares over n - 1 is its sample
      // variance, which should equal the first eigenvalue.
      Assert.Equal(pca.Eigenvalues[0], first.DotProduct(first) / (data.RowCount - 1), 6);
      var back = pca.Revert(scores);
      // Reverting all three components must restore the original data within 1e-9.
      Assert.True((back - data).InfinityNorm() < 1e-9);
    }

    [Fact]
    public void IncrementalPca_BatchesGiveComponentsOfWholeData()
    {
      var data = CorrelatedData(400, 2);
      var full = Pca(data);

      // Both incremental implementations run through the same four batches and checks.
      foreach (IIncrementalPCA ipca in new IIncrementalPCA[] { new IncrementalPCAFromCovarianceEVD(), new IncrementalPCAFromSVD() })
      {
        for (int b = 0; b < 4; b++)
        {
          // Four batches of 100 rows together cover all 400 rows used by the full analysis.
          ipca.ComputeNextBatch(data.SubMatrix(b * 100, 100, 0, 3));
        }
        for (int k = 0; k < 3; k++)
        {
          Assert.Equal(full.Eigenvalues[k], ipca.Eigenvalues[k], 6);
        }
        // Only the first two directions are compared.
        SameDirection(full.ComponentMatrix.Column(0), ipca.ComponentMatrix.Column(0), 1e-6);
        SameDirection(full.ComponentMatrix.Column(1), ipca.ComponentMatrix.Column(1), 1e-6);

        // the running mean centres new data like the full analysis does
        var expected = full.Transform(data, enCenteringMethod.PCAMean, 1);
        // Transform with one component uses the running mean; scores are compared up to sign since
        // components may be flipped.
        var actual = ipca.Transform(data, enCenteringMethod.PCAMean, 1);
        SameDirection(expected.Column(0), actual.Column(0), 1e-6);
      }
    }

    [Fact]
    public void FastIca_RecoversMixedSources()
    {
      int n = 2000;
      // Source 0 is a sine; source 1 is a sawtooth of period 97 running from -0.5 towards 0.5.
      var sources = Matrix<double>.Build.Dense(n, 2, (i, j) => j == 0 ? Math.Sin(i * 0.05) : ((i % 97) / 97.0 - 0.5));
      var mixing = Matrix<double>.Build.DenseOfArray(new[,] { { 1.0, 0.6 }, { 0.4, 1.0 } });
      // Each row of data is the mixing matrix applied to that row's sources.
      var data = sources.TransposeAndMultiply(mixing);
      var copy = data.Clone();

      var ica = new FastICA();
      // The last argument is the starting demixing guess; -1 is passed as given.
      var result = ica.Process(data, CancellationToken.None, -1, Matrix<double>.Build.DenseOfArray(new[,] { { 1.0, 0.3 }, { 0.2, 1.0 } }));

      Assert.True(ica.HasConverged);
      // The input matrix must come back unchanged, compared against the copy taken before
      // processing.
      Assert.Equal(copy, data);
      Assert.Equal(2, result.SourceSignal.Count);
      foreach (var found in result.SourceSignal)
      {
        var best = Enumerable.Range(0, 2).Max(j => Math.Abs(MathNet.Numerics.Statistics.Correlation.Pearson(found, sources.Column(j))));
        Assert.True(best > 0.99, $"correlation {best}");
      }
      var r0 = Math.Abs(MathNet.Numerics.Statistics.Correlation.Pearson(result.SourceSignal[0], sources.Column(0)));
      var r1 = Math.Abs(MathNet.Numerics.Statistics.Correlation.Pearson(result.SourceSignal[1], sources.Column(0)));
      // If both outputs matched the sine, each would correlate highly with source 0; requiring one
      // below 0.2 shows the two sources were told apart.
      Assert.True(Math.Min(r0, r1) < 0.2, "both outputs found the same source");
      Assert.True((result.DemixingMatrix * result.MixingMatrix - Matrix<double>.Build.DenseIdentity(2)).InfinityNorm() < 1e-9);
    }

    [Fact]
    public void SpikeTrainAlignment_FindsShiftAndCoincidentSpikes()
    {
      // train1 is deliberately unsorted, with 1500 listed first.
      var train1 = new List<long> { 1500, 100, 350, 720, 1000, 2200, 2600 };
      // train 2 is train 1 delayed by 30, with the spike at 2200 missing and one extra far from any
      var train2 = new List<long> { 130, 380, 750, 1030, 1530, 2630, 1800 };

      var alignment = new SpikeTrainAlignment(10, 50, 5).Compute(train1, train2);

      Assert.Equal(6, alignment.NumberCoincidentSpikes);
      Assert.DoesNotContain(alignment.CoincidentSpikes, t => t.Item1.Value == 2200);
      foreach (var pair in alignment.CoincidentSpikes)
      {
        // Each pair carries equal values, so train 2's spikes are reported with the found shift
        // already removed.
        Assert.Equal(pair.Item1.Value, pair.Item2.Value);
      }
      // indices refer to the sorted trains
      Assert.Equal(new KeyValuePair<int, long>(4, 1500), alignment.CoincidentSpikes[4].Item1);
      Assert.Equal(0, new SpikeTrainAlignment(10, 50, 5).Compute(new List<long>(), train2).NumberCoincidentSpikes);

      // 100 and 103 both lie within the jitter of the one 100 in train 2, which is paired once
      var close = new SpikeTrainAlignment(10, 50, 5).Compute(new List<long> { 100, 103, 500, 900 }, new List<long> { 100, 500, 900 });
      // The train 2 indices in the pairs are 0, 1, 2 with none repeated, so its single 100 is
      // paired only once.
      Assert.Equal(new[] { 0, 1, 2 }, close.CoincidentSpikes.Select(t => t.Item2.Key));
    }
  }
}
