using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
  /// <summary>
  /// The result of an independent component analysis: data times a column of DemixingMatrix gives a source.
  /// </summary>
  public class ICAResult
  {
    public Matrix<double> DemixingMatrix { get; set; }
    public Matrix<double> MixingMatrix { get; set; }
    public List<Vector<double>> SourceSignal { get; set; }
  }
}
