/*
 * Common contract for PCA variants: project centered data onto leading components and expose
 * eigenvalues and component columns.
 */
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public interface IPrincipalComponentAnalysis
  {
    Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1);
    Vector<double> Eigenvalues { get; set; }
    Matrix<double> ComponentMatrix { get; set; }
  }
}
