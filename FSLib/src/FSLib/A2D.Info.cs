/*
 * Gives each 2D filter class a short name and a one-line description. They are explicit IFilter2D
 * members, so they can be read only through an IFilter2D reference.
 */
using System;

namespace FSLib
{
    // The names and descriptions that FilterManager lists for the 2D filters in A2D.cs.
    public partial class FilterInvert
    {
        string IFilter2D.FilterName { get { return "Invert"; } }
        /// <summary>
        /// For example, a channel of 200 becomes 55.
        /// </summary>
        string IFilter2D.Description { get { return "Inverts each colour channel (255 minus the channel)"; } }
    }

    public partial class FilterSilver
    {
        string IFilter2D.FilterName { get { return "Silver"; } }
        /// <summary>
        /// The weights add up to 1, so a white pixel stays at 255 on every channel.
        /// </summary>
        string IFilter2D.Description { get { return "Grayscale by luminance: 0.299 R + 0.587 G + 0.114 B"; } }
    }

    public partial class FilterSilverAvg
    {
        string IFilter2D.FilterName { get { return "SilverAvg"; } }
        string IFilter2D.Description { get { return "Grayscale by the average of the three channels"; } }
    }

    public partial class FilterStyleBlueSky
    {
        string IFilter2D.FilterName { get { return "BlueSky"; } }
        /// <summary>
        /// The range is in degrees around the colour wheel.
        /// </summary>
        string IFilter2D.Description { get { return "Raises the saturation of hues from 150 to 250 degrees"; } }
    }
}
