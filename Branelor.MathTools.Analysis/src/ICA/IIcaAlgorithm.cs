using System.Threading;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
  /// <summary>
  /// Defines an interface for independent component analysis algorithms
  /// </summary>
  public interface IIcaAlgorithm
  {
    /// <summary>
    /// Carries out ICA on the specified input data "X". Optionally, a projected data set can be returned, along with a
    /// whitening matrix and resulting dewhitening matrix. Or a non-unique result "y", whereby it will be assumed that "Y"
    /// is iid and non-gaussian, and that the sampling has been done in an iid manner.
    /// </summary>
    ICAResult Process(Matrix<double> data, CancellationToken token, int components = -1, Matrix<double> initial = null);
  }
}
