/*
 * Performs principal component analysis from a supplied mean and covariance matrix.
 * FromCovarianceMatrix stores the inputs, and Compute must run before Transform or Revert. Compute
 * takes a symmetric eigen-decomposition, orders the eigenpairs by decreasing eigenvalue and
 * derives the variance proportions and the component collection. Transform centers data by one of
 * the enCenteringMethod modes and projects it onto the leading components; Revert maps scores back
 * and adds the column means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  public class PrincipalComponentAnalysis : IPrincipalComponentAnalysis
  {
    #region Properties
    public Vector<double> ColumnMeans { get; set; }
    public Matrix<double> CovarianceMatrix { get; set; }
    public Vector<double> ComponentProportions { get; set; }
    public Vector<double> CumulativeProportions { get; set; }
    public Vector<double> Eigenvalues { get; set; }
    public Matrix<double> ComponentMatrix { get; set; }
    public PrincipalComponentCollection ComponentCollection { get; set; }
    #endregion

    #region Constructor
    public static PrincipalComponentAnalysis FromCovarianceMatrix(Vector<double> mean, Matrix<double> cov)
    {
      return new PrincipalComponentAnalysis { ColumnMeans = mean, CovarianceMatrix = cov };
    }

    public void Compute()
    {
      var evd = CovarianceMatrix.Evd(Symmetricity.Symmetric);

      var eigenvalues = new List<double>();
      var eigenvectors = new List<Vector<double>>();

      // Eigenvalues that fail the IsReal check are dropped before sorting.
      for (var i = 0; i < evd.EigenValues.Count; i++)
      {
        if (evd.EigenValues[i].IsReal())
        {
          eigenvalues.Add(evd.EigenValues[i].Real);
          eigenvectors.Add(evd.EigenVectors.Column(i));
        }
      }
      // sortOrder lists indices by ascending eigenvalue and is read from its end, which gives
      // descending order; e.g. [1, 5, 3] gives sortOrder [0, 2, 1] and Eigenvalues [5, 3, 1].
      var sortOrder = eigenvalues.Select((x, i) => new KeyValuePair<double, int>(x, i)).OrderBy(x => x.Key).Select(x => x.Value).ToList();

      Eigenvalues = Vector<double>.Build.Dense(eigenvectors.Count);
      ComponentMatrix = Matrix<double>.Build.Dense(evd.EigenVectors.RowCount, eigenvectors.Count);
      for (var i = 0; i < sortOrder.Count; i++)
      {
        Eigenvalues[i] = eigenvalues[sortOrder[eigenvalues.Count - i - 1]];
        ComponentMatrix.SetColumn(i, eigenvectors[sortOrder[(evd.EigenValues.Count) - i - 1]]);
      }

      // generate the principal component collection
      CreateComponents();
    }

    private void CreateComponents()
    {
      var count = Eigenvalues.Count;

      ComponentProportions = Vector<double>.Build.Dense(count);
      CumulativeProportions = Vector<double>.Build.Dense(count);

      var sum = Eigenvalues.Sum();
      // A zero eigenvalue sum makes every proportion zero instead of dividing by zero.
      var mult = sum == 0 ? 0 : 1.0 / sum;

      for (int i = 0; i < count; i++)
      {
        ComponentProportions[i] = Eigenvalues[i] * mult;
      }

      // Running sum; e.g. eigenvalues [6, 3, 1] give proportions [0.6, 0.3, 0.1] and cumulative
      // [0.6, 0.9, 1.0].
      CumulativeProportions[0] = ComponentProportions[0];
      for (int i = 1; i < count; i++)
      {
        CumulativeProportions[i] = CumulativeProportions[i - 1] + ComponentProportions[i];
      }

      var components = new PrincipalComponent[count];
      for (int i = 0; i < components.Length; i++)
      {
        // Each component keeps a reference to this analysis and its index, and reads its values
        // from these vectors on demand.
        components[i] = new PrincipalComponent(this, i);
      }

      ComponentCollection = new PrincipalComponentCollection(components);
    }

    #endregion

    public Matrix<double> Transform(Matrix<double> matrix, enCenteringMethod centering, int components = -1)
    {
      var output = PerformCentering(matrix, centering, ColumnMeans);

      if (components == -1)
      {
        return output.Multiply(ComponentMatrix);
      }

      // Columns are ordered by decreasing eigenvalue, so the first components columns carry the
      // most variance.
      return output.Multiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
    }

    public static Matrix<double> PerformCentering(Matrix<double> matrix, enCenteringMethod centering, Vector<double> colMeans)
    {
      Matrix<double> output;
      // The InPlace modes modify and return the caller's matrix, and None returns the same
      // instance. SampleMean uses the input's own column means, while PCAMean uses the supplied
      // colMeans.
      switch (centering)
      {
        case enCenteringMethod.None:
          output = matrix;
          break;
        case enCenteringMethod.SampleMean:
          output = matrix.CenterByColumn();
          break;
        case enCenteringMethod.SampleMeanInPlace:
          matrix.CenterByColumnInPlace();
          output = matrix;
          break;
        case enCenteringMethod.PCAMean:
          output = matrix.SubtractColumnVector(colMeans);
          break;
        case enCenteringMethod.PCAMeanInPlace:
          matrix.SubtractColumnVectorInPlace(colMeans);
          output = matrix;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(centering), centering, null);
      }
      return output;
    }

    public Matrix<double> Revert(Matrix<double> matrix, int components = -1)
    {
      Matrix<double> data;
      if (components == -1)
      {
        // matrix·ComponentMatrixᵀ undoes the projection because a symmetric eigen-decomposition
        // yields orthonormal eigenvectors; matrix needs one column per component used.
        data = matrix.TransposeAndMultiply(ComponentMatrix);
      }
      else
      {
        data = matrix.TransposeAndMultiply(ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, components));
      }

      // Adds back ColumnMeans, undoing PCAMean centering.
      for (var i = 0; i < data.ColumnCount; i++)
      {
        data.SetColumn(i, data.Column(i).Add(ColumnMeans[i]));
      }

      return data;
    }
  }
}
