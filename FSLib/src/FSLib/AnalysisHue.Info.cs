using System;

namespace FSLib
{
    // The name and description that FilterManager lists for AnalysisHue.
    public partial class AnalysisHue
    {
        string IAnalysis.FilterName { get { return "Hue"; } }
        string IAnalysis.Description { get { return "Counts the strongly saturated red pixels"; } }
    }
}
