/*
 * Extends principal component analysis with batch-by-batch fitting and projection into a
 * caller-supplied output matrix.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public interface IIncrementalPCA : IPrincipalComponentAnalysis
  {
    void ComputeNextBatch(Matrix<double> data);
    void Transform(Matrix<double> matrix, enCenteringMethod centering, ref Matrix<double> output, int components = -1);
  }
}
