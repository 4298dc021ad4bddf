namespace Branelor.MathTools.Analysis.PCA
{
  /// <summary>
  /// How data are centred before a transform: not at all, by their own column means, or by the means of the analysis;
  /// the InPlace forms change the caller's matrix.
  /// </summary>
  public enum enCenteringMethod
  {
    None,
    SampleMean,
    SampleMeanInPlace,
    PCAMean,
    PCAMeanInPlace
  }
}
