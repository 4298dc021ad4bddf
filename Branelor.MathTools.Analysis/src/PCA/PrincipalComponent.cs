using System;
using System.Collections.ObjectModel;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
  /// <summary>
  /// Represents a principal component
  /// </summary>
  [Serializable]
  public class PrincipalComponent
  {
    private int index;
    /// <summary>
    /// The parent analysis is not serialized, so after deserialization every property except Index
    /// fails.
    /// </summary>
    [NonSerialized] private PrincipalComponentAnalysis principalComponentAnalysis;

    internal PrincipalComponent(PrincipalComponentAnalysis analysis, int index)
    {
      this.index = index;
      principalComponentAnalysis = analysis;
    }

    #region Properties
    /// <summary>
    /// Gets the <see cref="PrincipalComponent"/> index
    /// </summary>
    public int Index => index;

    /// <summary>
    /// Gets the <see cref="PrincipalComponentAnalysis"/> that contains the component
    /// </summary>
    public PrincipalComponentAnalysis Analysis => principalComponentAnalysis;
    #endregion

    /// <summary>
    /// Gets the variance in the component proportion.
    /// </summary>
    public double Proportion => principalComponentAnalysis.ComponentProportions[index];

    /// <summary>
    /// Gets the cumulative proportion of the variance in the principal component.
    /// </summary>
    public double CumulativeProportion => principalComponentAnalysis.CumulativeProportions[index];

    /// <summary>
    /// Gets the Eigenvalues of the covariance matrix associated with the component. Eigenvalues measure
    /// the amount of variance explained by the principal component.
    /// </summary>
    public double Eigenvalue => principalComponentAnalysis.Eigenvalues[index];

    /// <summary>
    /// Returns the eigenvector of the covariance matrix associated with the principal component.
    /// </summary>
    public double[] Eigenvector => principalComponentAnalysis.ComponentMatrix.Column(index).ToArray();

  }

  /// <summary>
  /// Represents a collection of principal components in a <see cref="PrincipalComponentAnalysis"/>.
  /// </summary>
  [Serializable]
  public class PrincipalComponentCollection : ReadOnlyCollection<PrincipalComponent>
  {
    internal PrincipalComponentCollection(PrincipalComponent[] components)
      : base(components)
    {

    }
  }
}
