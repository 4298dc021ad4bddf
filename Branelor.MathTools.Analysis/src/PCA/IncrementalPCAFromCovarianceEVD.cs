/*
 * Keeps a running mean and covariance over successive batches of rows and redoes a full
 * eigen-decomposition of the pooled covariance after each batch. ComputeNextBatch merges a batch
 * into the running state and republishes Eigenvalues and ComponentMatrix. The Transform overloads
 * project new data with the latest components and center against the running mean when asked.
 */
using System;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;


namespace Branelor.MathTools.Analysis.PCA
{
  public class IncrementalPCAFromCovarianceEVD : IIncrementalPCA, IPrincipalComponentAnalysis
  {
    public Vector<double> Eigenvalues { get; set; }
    public Matrix<double> ComponentMatrix { get; set; }

    private int nSamplesSeen = 0;
    private int nTotalSamples = 0;
    private Vector<double> mean;
    private Matrix<double> covariance;

    public void ComputeNextBatch(Matrix<double> data)
    {
      var nVariables = data.ColumnCount;
      var newPatternsCount = data.RowCount;

      nTotalSamples += newPatternsCount;

      var newMean = data.ColumnMeans();
      // Centers the caller's matrix in place, so data is changed after this call.
      data.CenterByColumnInPlace();

      var newcov = data.TransposeThisAndMultiply(data);

      // On the first batch the covariance is the sample covariance, and mean is zeroed so the
      // running-mean line below reduces to newMean.
      if (nSamplesSeen == 0)
      {
        covariance = newcov.Divide(newPatternsCount - 1);
        mean = DenseVector.Create(nVariables, 0.0);
      }
      else
      {
        // Pooled covariance: (N−1)·C = (n₀−1)·C₀ + scatter + (n₀n/N)·δδᵀ. The square root makes
        // the outer product carry that factor; e.g. n₀=10 and n=5 give √(50/15)≈1.83 and an
        // outer-product weight of 3.33.
        var newMeanCorrection = Math.Sqrt((double)nSamplesSeen * newPatternsCount / nTotalSamples) * (newMean.Subtract(mean));
        covariance.Multiply(nSamplesSeen - 1, covariance);
        covariance.Add(newcov, covariance);
        covariance.Add(newMeanCorrection.OuterProduct(newMeanCorrection), covariance);
        covariance.Divide(nTotalSamples - 1, covariance);
      }
      mean = (mean.Multiply(nSamplesSeen) + (newMean.Multiply(newPatternsCount))).Divide(nTotalSamples);

      nSamplesSeen = nTotalSamples;
      var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(mean, covariance);
      pca.Compute();

      Eigenvalues = pca.Eigenvalues;
      ComponentMatrix = pca.ComponentMatrix;
    }

    public void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1)
    {
      var data = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);
      if (components == -1)
      {
        // Reuses output when its shape matches and allocates a new matrix otherwise; output must
        // not be null, because its size is read.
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

    public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
    {
      var data = PrincipalComponentAnalysis.PerformCentering(matrix, centering, mean);
      if (components == -1)
      {
        return data.Multiply(ComponentMatrix);
      }
      else
      {
        return data.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
      }
    }
  }
}
