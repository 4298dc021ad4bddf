using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.MathNetHelpers
{
  /// <summary>
  /// Column-wise helpers for data matrices whose rows are observations and whose columns are variables.
  /// </summary>
  public static class MatrixExtensions
  {
    /// <summary>
    /// The mean of each column.
    /// </summary>
    public static Vector<double> ColumnMeans(this Matrix<double> matrix)
    {
      return matrix.ColumnSums().Divide(matrix.RowCount);
    }

    /// <summary>
    /// A copy of the matrix with the mean of each column subtracted.
    /// </summary>
    public static Matrix<double> CenterByColumn(this Matrix<double> matrix)
    {
      return matrix.SubtractColumnVector(matrix.ColumnMeans());
    }

    /// <summary>
    /// Subtracts the mean of each column from the matrix itself.
    /// </summary>
    public static void CenterByColumnInPlace(this Matrix<double> matrix)
    {
      matrix.SubtractColumnVectorInPlace(matrix.ColumnMeans());
    }

    /// <summary>
    /// A copy of the matrix with vector[j] subtracted from every element of column j.
    /// </summary>
    public static Matrix<double> SubtractColumnVector(this Matrix<double> matrix, Vector<double> vector)
    {
      var output = matrix.Clone();
      output.SubtractColumnVectorInPlace(vector);
      return output;
    }

    /// <summary>
    /// Subtracts vector[j] from every element of column j of the matrix itself.
    /// </summary>
    public static void SubtractColumnVectorInPlace(this Matrix<double> matrix, Vector<double> vector)
    {
      if (vector.Count != matrix.ColumnCount)
      {
        throw new ArgumentException("The vector needs one value per column.", nameof(vector));
      }
      for (int j = 0; j < matrix.ColumnCount; j++)
      {
        var v = vector[j];
        for (int i = 0; i < matrix.RowCount; i++)
        {
          matrix.At(i, j, matrix.At(i, j) - v);
        }
      }
    }

    /// <summary>
    /// Whitens the data (rows are observations): the result has the identity as its covariance.
    /// K is the p×p whitening matrix, so that the result equals the centred data times K. The input is not changed.
    /// </summary>
    /// <param name="center">Whether the column means are removed before whitening.</param>
    public static Matrix<double> WhiteningAlongColumn(this Matrix<double> matrix, out Matrix<double> K, bool center)
    {
      var data = center ? matrix.CenterByColumn() : matrix;
      var cov = data.TransposeThisAndMultiply(data).Divide(Math.Max(1, data.RowCount - 1));
      var evd = cov.Evd(Symmetricity.Symmetric);
      var e = evd.EigenVectors;
      var d = evd.EigenValues.Real();
      var scale = Matrix<double>.Build.Diagonal(d.Count, d.Count, i => d[i] > 0 ? 1.0 / Math.Sqrt(d[i]) : 0.0);
      K = e.Multiply(scale).TransposeAndMultiply(e);
      return data.Multiply(K);
    }
  }

  /// <summary>
  /// Singular value decomposition with the thin left singular vectors.
  /// </summary>
  public static class SvdHelper
  {
    /// <summary>
    /// U is m×min(m,n) and s holds the singular values, largest first.
    /// </summary>
    public static void Compute(Matrix<double> matrix, out Matrix<double> U, out Vector<double> s)
    {
      var svd = matrix.Svd(true);
      var k = Math.Min(matrix.RowCount, matrix.ColumnCount);
      U = svd.U.SubMatrix(0, matrix.RowCount, 0, k);
      s = svd.S;
    }
  }
}
