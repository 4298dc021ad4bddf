/*
 * Tracks principal components over successive batches by updating a factorization of the scatter
 * matrix rather than the covariance. U holds left singular vectors and S the singular values as a
 * diagonal matrix. Each later batch stacks U·S, the centered batch and a mean-correction column,
 * reduces the stack with QR and an SVD of R, and rebuilds U and S. Eigenvalues are derived from S,
 * and the Transform overloads work as in the covariance-based class.
 */
using System;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.Providers.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public class IncrementalPCAFromSVD : IIncrementalPCA, IPrincipalComponentAnalysis
  {
    private int nSamplesSeen = 0;
    private int nTotalSamples = 0;

    private Matrix<double> S;
    private Matrix<double> U;
    private Vector<double> mean;

    public Vector<double> Eigenvalues { get; set; }
    public Matrix<double> ComponentMatrix { get; set; }

    public void ComputeNextBatch(Matrix<double> data)
    {
      var nVariables = data.ColumnCount;
      var newPatternsCount = data.RowCount;

      nTotalSamples += newPatternsCount;

      var newMean = data.ColumnMeans();
      // Centers the caller's matrix in place.
      data.CenterByColumnInPlace();

      if (nSamplesSeen == 0)
      {
        // The extra zero column adds nothing to m·mᵀ, so the factors still describe the centered
        // batch alone.
        var m = DenseMatrix.Create(nVariables, newPatternsCount + 1, 0);
        m.SetSubMatrix(0, 0, data.Transpose());
        SvdHelper.Compute(m, out U, out var s);
        S = DenseMatrix.OfDiagonalVector(s);
        mean = DenseVector.Create(nVariables, 0.0);
      }
      else
      {
        // Uses the same weight as the covariance-based update: its outer product equals
        // (n₀n/N)·δδᵀ.
        var newMeanCorrection = Math.Sqrt((double)nSamplesSeen * newPatternsCount / nTotalSamples) * (newMean.Subtract(mean));

        // m2·m2ᵀ = U·S²·Uᵀ + batch scatter + correction·correctionᵀ, which is the pooled scatter,
        // so the left singular vectors of m2 are the new components.
        var m2 = DenseMatrix.Create(nVariables, nVariables + newPatternsCount + 1, 0);
        m2.SetSubMatrix(0, 0, U.Multiply(S));
        m2.SetSubMatrix(0, nVariables, data.Transpose());
        m2.SetColumn(nVariables + newPatternsCount, newMeanCorrection);

        Matrix<double> q, r;
        DoQR(m2, QRMethod.Full, out q, out r);

        // With m2 = q·r and r = u2·s2·v2ᵀ, m2 = (q·u2)·s2·v2ᵀ, so q·u2 and s2 are the singular
        // factors of m2.
        SvdHelper.Compute(r, out var u2, out var s2);

        S = DenseMatrix.OfDiagonalVector(s2);
        U = q.Multiply(u2);
      }

      mean = (mean.Multiply(nSamplesSeen) + (newMean.Multiply(newPatternsCount))).Divide(nTotalSamples);
      nSamplesSeen = nTotalSamples;
      // Covariance eigenvalues are squared singular values over N−1; e.g. a singular value of 6
      // with N=10 gives 36/9 = 4.
      Eigenvalues = S.Diagonal().PointwiseMultiply(S.Diagonal()).Divide(nTotalSamples - 1);
      ComponentMatrix = U;
    }

    /// <summary>
    /// The managed provider factors in place on the column-major Values arrays, hence the
    /// DenseMatrix casts; tau receives min(rows, columns) Householder scalars.
    /// </summary>
    private void DoQR(Matrix<double> matrix, QRMethod method, out Matrix<double> q, out Matrix<double> r)
    {
      var tau = new double[Math.Min(matrix.RowCount, matrix.ColumnCount)];
      var provider = new ManagedLinearAlgebraProvider();
      if (method == QRMethod.Full)
      {
        // In full mode r starts as a copy and is overwritten with R, while q receives the square
        // RowCount×RowCount orthogonal factor.
        r = matrix.Clone();
        q = new DenseMatrix(matrix.RowCount);
        provider.QRFactor(((DenseMatrix)r).Values, matrix.RowCount, matrix.ColumnCount, ((DenseMatrix)q).Values, tau);
        return;
      }
      q = matrix.Clone();
      r = new DenseMatrix(matrix.ColumnCount);
      provider.ThinQRFactor(((DenseMatrix)q).Values, matrix.RowCount, matrix.ColumnCount, ((DenseMatrix)r).Values, tau);
    }

    public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
    {
      var output = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);
      if (components == -1)
      {
        return output.Multiply(ComponentMatrix);
      }
      else
      {
        return output.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
      }
    }

    public void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1)
    {
      var data = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);
      if (components == -1)
      {
        if (output.RowCount != data.RowCount || output.ColumnCount != ComponentMatrix.ColumnCount)
        {
          output = data.Multiply(ComponentMatrix);
        }
        else
        {
          data.Multiply(ComponentMatrix, output);
        }
      }
      else
      {
        if (output.RowCount != data.RowCount || output.ColumnCount != components)
        {
          output = data.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
        }
        else
        {
          data.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components), output);
        }
      }
    }
  }
}
