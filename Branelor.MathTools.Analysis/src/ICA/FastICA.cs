/*
 * Estimates independent components with symmetric FastICA using a cubic nonlinearity. Process
 * whitens the data and runs ComputeSymmetric on it. It then folds the whitening matrix into the
 * result, inverts that for the mixing matrix and projects the raw data to get the sources.
 * ComputeSymmetric alternates symmetric decorrelation of all rows with a fixed-point update. It
 * stops when GetAbsoluteMin shows the rows have stopped moving or MaxIterations is reached, and it
 * resets hasConverged and numIterations on each run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.Analysis.ICA
{
  public class FastICA : IIcaAlgorithm
  {
    private int maxIterations = 1000;
    private double tolerance = 0.0001;

    protected bool hasConverged;
    /// <summary>
    /// Counts the fixed-point updates made in the last run.
    /// </summary>
    protected int numIterations;

    public bool HasConverged => hasConverged;
    public int NumIterations => numIterations;

    public int MaxIterations
    {
      get { return maxIterations; }
      set { maxIterations = value; }
    }

    public double Tolerance
    {
      get { return tolerance; }
      set { tolerance = value; }
    }

    public FastICA()
    {
    }


    public ICAResult Process(Matrix<double> data, CancellationToken token, int components = -1, Matrix<double> initial = null)
    {
      if (token.IsCancellationRequested)
      {
        throw new TaskCanceledException();
      }

      var res = new ICAResult();

      Matrix<double> k; // whitening matrix
      // step 1: preprocess: Whiten the input data
      var white = data.WhiteningAlongColumn(out k, true);

      if (components == -1)
      {
        components = data.ColumnCount;
      }

      // A random start means results can differ between runs.
      if (initial == null)
      {
        initial = Matrix<double>.Build.Random(components, data.ColumnCount);
      }

      var demix = ComputeSymmetric(white, token, components, initial);

      // This gives k·demixᵀ, so column i is row i of the unmixing matrix mapped through the
      // whitening matrix, ready to apply to the raw data below.
      demix = k.TransposeAndMultiply(demix);
      res.DemixingMatrix = demix;

      // Inverse requires DemixingMatrix to be square.
      res.MixingMatrix = res.DemixingMatrix.Inverse();

      if (token.IsCancellationRequested)
      {
        throw new TaskCanceledException();
      }

      res.SourceSignal = new List<Vector<double>>();
      for (int i = 0; i < res.DemixingMatrix.ColumnCount; i++)
      {
        res.SourceSignal.Add(data.Multiply(res.DemixingMatrix.Column(i)));
      }

      return res;
    }

    private Matrix<double> BuildSameAs(Matrix<double> data)
    {
      return Matrix<double>.Build.SameAs(data);
    }

    private Matrix<double> ComputeSymmetric(Matrix<double> data, CancellationToken token, int components, Matrix<double> initial)
    {
      if (token.IsCancellationRequested)
      {
        throw new TaskCanceledException();
      }

      var patterns = data.RowCount;
      var origLen = data.ColumnCount;

      var oldW = initial;
      var curW = initial;

      var d = Matrix<double>.Build.Dense(components, components);

      var firstIteration = true;

      hasConverged = false;

      numIterations = 0;

      var inSignal = BuildSameAs(data);
      var outSignal = BuildSameAs(data);
      var symMatrix = DenseMatrix.Create(origLen, origLen, 0);

      var edgWtX = DenseVector.Create(initial.ColumnCount, 0);

      do
      {
        if (token.IsCancellationRequested)
        {
          throw new TaskCanceledException();
        }

        MakeOrthogonalProjectionBasis(components, curW, ref d);

        curW = d.Multiply(curW);

        // |diag(curW·oldWᵀ)| compares each row with its previous value while ignoring sign; taking
        // the minimum lets the slowest row decide.
        var absMin = GetAbsoluteMin(oldW, curW);

        if (!firstIteration)
        {
          // The check runs only after the first pass, since oldW is still the raw initial matrix
          // then. Example: tolerance 0.0001 and absMin 0.99995 stop the loop as converged;
          // reaching maxIterations also stops it, with hasConverged false.
          if ((1 - absMin < tolerance) || (numIterations >= maxIterations))
          {
            hasConverged = (numIterations < maxIterations);

            break; // while (true)
          }
        }

        oldW = curW;

        numIterations++;

        data.TransposeAndMultiply(oldW, inSignal);

        // This must follow the projection: it reads inSignal, writes cubes to outSignal and writes
        // per-row mean derivatives to edgWtX.
        EvaluateKurtosisContrast(inSignal, outSignal, edgWtX);

        data.TransposeThisAndMultiply(outSignal, symMatrix);
        symMatrix.Divide(patterns, symMatrix);

        curW = Matrix<double>.Build.Dense(components, origLen);
        for (int i = 0; i < components; i++)
        {
          // Fixed-point update w ← E{x g(wᵀx)} − E{g′(wᵀx)}·w; after division by the sample count,
          // symMatrix column i holds E{x g(wᵀx)}.
          curW.SetRow(i, symMatrix.Column(i) - oldW.Row(i).Multiply(edgWtX[i]));
        }

        firstIteration = false;
      }
      while (true);

      return curW;
    }

    /// <summary>
    /// Fills K[i,j] = Σ v[i,k]·v[j,k]/d[k], skipping zero d[k]. When v and d are the left singular
    /// vectors and singular values of W, this is (W·Wᵀ)^(−1/2), so K·W has orthonormal rows.
    /// </summary>
    private static void MakeOrthogonalProjectionBasis(int components, Matrix<double> W, ref Matrix<double> K)
    {
      Vector<double> diagonalElements;
      Matrix<double> v;

      SvdHelper.Compute(W, out v, out diagonalElements);

      for (int i = 0; i < components; i++)
      {
        for (int j = 0; j < components; j++)
        {
          var value = 0.0d;
          for (int k = 0; k < diagonalElements.Count; k++)
          {
            if (diagonalElements[k] != 0.0d)
            {
              value += (v[i, k] * v[j, k]) / diagonalElements[k];
            }
          }
          K[i, j] = value;
        }
      }
    }

    /// <summary>
    /// GWX is scratch space: the squares must be averaged into EDGWX before they are overwritten
    /// with cubes.
    /// </summary>
    private static void EvaluateKurtosisContrast(Matrix<double> WX, Matrix<double> GWX, Vector<double> EDGWX)
    {
      // G(u) = u^4 / 4
      // g(u) = u^3
      // g'(u) = 3u^2

      // In a FastICA iteration, we need E(g(WtX)), and E(g'(WtX))

      // GWX = WX .^ 2
      WX.PointwiseMultiply(WX, GWX);

      // E{g'(WX)} = 3 * [ Mean[Col 0 of GWX], ..., Mean[Last Col of GWX] ]
      GWX.ColumnMeans().Multiply(3, EDGWX);

      // GWX = g(WX) = WX .^ 3, for use in calculating E{Xg(WX)} in FastICA iteration
      GWX.PointwiseMultiply(WX, GWX);
    }

    private static double GetAbsoluteMin(Matrix<double> W0, Matrix<double> W)
    {
      return W.TransposeAndMultiply(W0).Diagonal().AbsoluteMinimum();
    }

  }
}
