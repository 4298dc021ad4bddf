/*
 * Declares one asynchronous entry point for running an analysis.
 */
using System.Threading.Tasks;

namespace Branelor.CMOS.Tools
{
	public interface IAnalysisRunner
	{
		Task RunAsync();
	}
}
