using System;

namespace FSLib
{
    // The names and descriptions that FilterManager lists for the 3D filters in AF3D.cs.
    public partial class FilterFuga
    {
        string IFilter3D.FilterName { get { return "Fuga"; } }
        string IFilter3D.Description { get { return "Black and white: white where the channel average is above 70"; } }
    }

    public partial class FilterPiyo
    {
        string IFilter3D.FilterName { get { return "Piyo"; } }
        string IFilter3D.Description { get { return "Grayscale by the average of the three channels"; } }
    }
}
